namespace jalridex.mdss.core.infrastructure
{
    /// <summary>
    ///     Represents the statistical information of BLOCKED files that have been tagged by the remediation action
    /// </summary>
    [Serializable]
    public sealed class TaggingStatisticsDto
    {
        /// <summary>
        /// Number of tagged files.
        /// </summary>
        public required long Total { get; set; }
    }
}
