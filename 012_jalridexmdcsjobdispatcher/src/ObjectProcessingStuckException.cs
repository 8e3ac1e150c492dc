/*
 * Sealed exception type, constructed only from a message plus an inner exception.
 */
using System;

namespace jalridex.mdcs.job.dispatcher
{
    public sealed class ObjectProcessingStuckException : Exception
    {
        /// <summary>
        /// Both arguments go unchanged to the base Exception constructor.
        /// </summary>
        public ObjectProcessingStuckException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
