/*
 * Enumerations shared across the service; some members share a value with another member, so a
 * stored number cannot always be mapped back to one name.
 */
namespace jalridex.mdss.workflowmanager.service
{
    public enum ScanInstanceType
    {
        MdCore,
        MdCloud
    }

    public enum OnDemandReprocessType
    {
        MultiSelectFileReprocess,
        FilteredReprocess
    }

    public enum WorkflowType
    {
        Default,
        Basic,
        /// <summary>
        /// Standard takes Basic's value, 1, so the two names are the same value wherever they are
        /// stored or compared.
        /// </summary>
        Standard = Basic
    }

    public enum ScanSortOption
    {
        StartTime,
        Name,
        WorkflowId
    }

    public enum StatisticsEventType
    {
        ScanStatistics,
        WorkflowRemediations
    }

    public enum ScanProcessFlow
    {
        WithScanning,
        WithoutScanning,
        ScanEngine = WithScanning,
        /// <summary>
        /// ScanEngine reuses 0 from WithScanning, and this member is set to 2 explicitly, so the
        /// values run 0, 1, 0, 2.
        /// </summary>
        MetadataCustomsScan = 2
    }

    internal enum WorkflowLogAction
    {
        Add,
        Update,
        Delete,
        SetDefault,
        Import
    }

    internal enum ScanLogAction
    {
        Add,
        Update,
        Delete,
        Import
    }

    internal enum ValidatedEventOperationType
    {
        Add,
        Update,
        Delete,
        Import
    }

    internal enum RecurrencePatternType
    {
        Hourly,
        Daily,
        Weekly,
        Monthly,
        Minutely
    }

    internal enum TechnologyStatus
    {
        Unknown,
        Disabled,
        Enabled
    }
}
