using System;
using jalridex.mdcs.common;

namespace jalridex.mdcs.models
{
    /// <summary>
    /// Timing and retry data for one file as it moves through streaming, scanning and processing.
    /// </summary>
    public sealed class FileProcessingDetails
    {
        /// <summary>
        /// Shared instance with every time at the UTC minimum and every count at zero; it is a
        /// single object, so setting its public properties changes it for every caller.
        /// </summary>
        public static FileProcessingDetails Default { get; } = new ()
        {
            StreamingStartedTime = DateTimeHelper.MinValueUtc,
            StreamingCompletedTime = DateTimeHelper.MinValueUtc,
            StreamingTimeSpanMs = 0,
            ScanCompletedTime = DateTimeHelper.MinValueUtc,
            ProcessingTimeSpanMs = 0,
            ProcessingFailedTime = DateTimeHelper.MinValueUtc,
            ProcessingRetryCount = 0
        };

        //The time the streaming of the file started
        public DateTime StreamingStartedTime { get; set; }

        //The time the streaming of the file completed
        public DateTime StreamingCompletedTime { get; set; }

        //The time streaming of the file took expressed in milliseconds
        public long StreamingTimeSpanMs { get; set; }

        //The DateTime the ScanCenter completed the scanning process (when we received ScanResult)
        public DateTime ScanCompletedTime { get; set; }

        public long ProcessingTimeSpanMs { get; set; }
        /// <summary>
        /// Private init means only this class can set these, so outside code never sets a failure
        /// time or retry count.
        /// </summary>
        public DateTime? ProcessingFailedTime { get; private init; }
        public int ProcessingRetryCount { get; private init; }
    }
}
