/*
 * Sealed subclass of CoreScanException that only forwards a message and inner exception to its
 * base constructor.
 */
using System;

namespace jalridex.mdcs.scanning
{
    internal sealed class FailedToTestCoreException : CoreScanException
    {
        public FailedToTestCoreException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
