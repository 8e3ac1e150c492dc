/*
 * Defines a sealed exception with three constructors: message and cause, message only, or nothing.
 */
using System;

namespace jalridex.mdss.discovery
{
    public sealed class ObjectDiscoveryException : Exception
    {
        public ObjectDiscoveryException(string message, Exception innerException) : base(message, innerException) { }

        public ObjectDiscoveryException(string message) : base(message)
        {
        }

        /// <summary>
        /// Sets no message, so Message falls back to the base Exception default and InnerException
        /// stays null.
        /// </summary>
        public ObjectDiscoveryException()
        {
        }
    }
}
