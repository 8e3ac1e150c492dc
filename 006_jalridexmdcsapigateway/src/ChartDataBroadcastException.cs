/*
 * Declares a sealed internal exception that wraps an inner exception with a message.
 */
using System;

namespace jalridex.mdcs.api.gateway
{
    internal  sealed  class ChartDataBroadcastException : Exception
    {
        /// <summary>
        /// Passes both arguments unchanged to the base Exception constructor.
        /// </summary>
        public ChartDataBroadcastException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
