namespace jalridex.mdss.core.infrastructure
{
    /// <summary>
    ///     Represents the aggregated statistics for the scanned files.
    /// </summary>
    [Serializable]
    public sealed class WorkflowStatisticsDto
    {
        /// <summary>
        /// Every group is nullable; null means no statistics of that kind were calculated, not a
        /// count of zero.
        /// </summary>
        public TaggingStatisticsDto? TaggingStatistics { get; init; }

        /// <summary>
        ///     Represents the statistical information of ALLOWED files that have been kept by the remediation action
        /// </summary>
        public KeepStatisticsDto? KeepAllowedStatistics { get; init; }

        /// <summary>
        ///     Represents the statistical information of BLOCKED files that have been kept by the remediation action
        /// </summary>
        public KeepStatisticsDto? KeepBlockedStatistics { get; init; }

        /// <summary>
        ///     Represents the statistical information of SANITIZED files that have been kept by the remediation action
        /// </summary>
        public KeepStatisticsDto? KeepSanitizedStatistics { get; init; }

        /// <summary>
        ///     Represents the statistical information of ALLOWED files that have been moved by the remediation action
        /// </summary>
        public MovedStatisticsDto? MovedAllowedStatistics { get; init; }

        /// <summary>
        ///     Represents the statistical information of SANITIZED files that have been moved by the remediation action
        /// </summary>
        public MovedStatisticsDto? MovedSanitizedStatistics { get; init; }

        /// <summary>
        ///     Represents the statistical information of BLOCKED files that have been moved by the remediation action
        /// </summary>
        public MovedStatisticsDto? MovedBlockedStatistics { get; init; }


        /// <summary>
        ///     Represents the statistical information of ALLOWED files that have been copied by the remediation action
        /// </summary>
        public MovedStatisticsDto? CopyAllowedStatistics { get; init; }

        /// <summary>
        ///  Represents the statistical information of BLOCKED files that have been copied by the remediation action
        /// </summary>
        public MovedStatisticsDto? CopyBlockedStatistics { get; init; }

        /// <summary>
        ///     Represents the statistical information of ALLOWED files that have been deleted by the remediation action
        /// </summary>
        public DeleteStatisticsDto? DeleteAllowedStatistics { get; init; }

        /// <summary>
        ///     Represents the statistical information of BLOCKED files that have been deleted by the remediation action
        /// </summary>
        public DeleteStatisticsDto? DeleteBlockedStatistics { get; init; }

        /// <summary>
        ///     Denotes the latest time when statistics are calculated.
        /// </summary>
        public DateTime? LastCalculatedStatisticsTime { get; set; }
    }
}
