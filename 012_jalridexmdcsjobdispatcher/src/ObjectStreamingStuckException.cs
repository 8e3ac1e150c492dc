/*
 * Internal sealed exception pairing a message with an inner cause.
 */
using System;

namespace jalridex.mdcs.job.dispatcher
{
    internal sealed class ObjectStreamingStuckException : Exception
    {
        /// <summary>
        /// Sole constructor; either argument may be null.
        /// </summary>
        public ObjectStreamingStuckException(string? message, Exception? innerException) : base(message, innerException) { }
    }
}
