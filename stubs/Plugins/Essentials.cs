// Stand-in for Xamarin.Essentials' PhoneDialer and FeatureNotSupportedException: the dialler says what it dialled.
using System;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));

            Console.WriteLine("[dialer] " + number);
        }
    }
}
