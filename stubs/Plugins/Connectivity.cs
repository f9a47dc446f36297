// Stand-in for Plugin.Connectivity: the phone's network, off while GALDERIX_OFFLINE is 1.
using System;

namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        public bool IsConnected => Environment.GetEnvironmentVariable("GALDERIX_OFFLINE") != "1";
    }
}
