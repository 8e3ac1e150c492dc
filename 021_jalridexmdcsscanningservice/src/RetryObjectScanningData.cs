using System;

namespace jalridex.mdcs.scanning.service
{
    /// <summary>
    ///  Data of object scanning to retry the scan
    /// </summary>
    public sealed class RetryObjectScanningData
    {
        /// <summary>
        /// The scan context of the object whose scan failed.
        /// </summary>
        internal ScanningData ScanningData { get; init; }

        internal ObjectReadyForScanEvent ObjectReadyForScanEvent { get; init; }

        /// <summary>
        /// Decides whether the engine is reported unavailable and is stored on the file once
        /// retries run out.
        /// </summary>
        internal Exception Exception { get; init; }
    }
}
