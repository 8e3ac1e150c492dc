/*
 * Settings for scanning new files: an on/off switch, a start date and a handling choice.
 */
using System;

namespace jalridex.mdcs.models
{
    public sealed class NewFilesScanConfig
    {
        public bool IsEnabled { get; set; }
        public DateTime StartDate { get; set; }
        public NewFilesHandlingType HandlingType { get; set; }
    }
}
