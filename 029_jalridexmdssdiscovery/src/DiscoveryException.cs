/*
 * Defines a sealed exception whose only constructor takes both a message and an inner exception.
 */
using System;

namespace jalridex.mdss.discovery
{


    public sealed class DiscoveryException : Exception
    {
        public DiscoveryException(string message, Exception innerException) : base(message, innerException) { }
    }
}
