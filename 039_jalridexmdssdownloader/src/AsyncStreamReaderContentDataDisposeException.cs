/*
 * Internal sealed exception that pairs a message with a wrapped cause.
 */
using System;

namespace jalridex.mdss.downloader
{
    internal sealed class AsyncStreamReaderContentDataDisposeException : Exception
    {
        /// <summary>
        /// The base constructor stores the cause as InnerException.
        /// </summary>
        public AsyncStreamReaderContentDataDisposeException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
