/*
 * Extends FileBase with processing data: progress, scan result, remediation, engines used, state,
 * error details and creation, modification and discovery timestamps.
 */
using System;
using System.Collections.Generic;

namespace jalridex.mdcs.models
{
    public sealed class File : FileBase
    {
        public Progress Progress { get; set; }
        /// <summary>
        /// FileProcessingDetails, Remediation and CoreEngines start as new, non-null instances,
        /// while Progress and ScanResult start null.
        /// </summary>
        public FileProcessingDetails FileProcessingDetails { get; set; } = new FileProcessingDetails();
        public CoreScanResult ScanResult { get; set; }
        /// <summary>
        /// The setter is internal, so only this assembly can replace it, as
        /// GetSanitizedFileFromOriginalFile does in its initializer.
        /// </summary>
        public Remediation Remediation { get; internal set; } = new Remediation();
        public IEnumerable<CoreEngine> CoreEngines { get; set; } = new List<CoreEngine>();
        public ProcessingState ProcessingState { get; set; }
        public string ExceptionDetails { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastModified { get; set; }
        public DateTime DiscoveryStarted { get; set; }
    }
}
