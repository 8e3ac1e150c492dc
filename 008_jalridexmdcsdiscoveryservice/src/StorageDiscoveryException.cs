/*
 * Internal sealed exception carrying a message, optionally wrapping the causing exception, both
 * passed unchanged to the base Exception constructors.
 */
using System;

namespace jalridex.mdcs.discovery.service
{
    internal sealed class StorageDiscoveryException : Exception
    {
        public StorageDiscoveryException(string message, Exception innerException) : base(message, innerException)
        {

        }
        public StorageDiscoveryException(string message) : base(message)
        {

        }
    }
}
