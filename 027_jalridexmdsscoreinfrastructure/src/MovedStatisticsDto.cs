namespace jalridex.mdss.core.infrastructure
{
    /// <summary>
    ///     Represents the statistical information of SCANNED files that have been moved by the remediation action
    /// </summary>
    [Serializable]
    public sealed class MovedStatisticsDto
    {
        /// <summary>
        /// A total plus the destination, so the count can be reported against where the files went.
        /// </summary>
        public required long Total { get; set; }

        public required NewStorage DestinationStorageInformation { get; set; }
    }
}
