using System;

namespace GaldeRix.Common.Exceptions
{
    /// <summary>
    /// A server answered with a non-success status or reported that the operation failed.
    /// </summary>
    public class ServiceProviderException : Exception
    {
    }
}
