namespace jalridex.mdss.core.infrastructure
{
    /// <summary>
    ///     Represents the statistical information of files SCANNED files that have been keep by the remediation action
    /// </summary>
    [Serializable]
    public sealed class KeepStatisticsDto
    {
        /// <summary>
        /// Number of files left in place.
        /// </summary>
        public required long Total { get; set; }
    }
}
