/*
 * Defines a sealed exception built from a message, with an optional wrapped cause.
 */
using System;

namespace jalridex.mdss.discovery
{
    public sealed class DownloadInformationRetrieveException : Exception
    {
        public DownloadInformationRetrieveException(string message, Exception baseException) : base(message, baseException) { }

        /// <summary>
        /// Leaves InnerException null, for failures that have no underlying exception to wrap.
        /// </summary>
        public DownloadInformationRetrieveException(string message) : base(message)
        {
        }
    }
}
