namespace jalridex.mdss.core.infrastructure
{
    /// <summary>
    ///     Represents the statistical information of SCANNED files that have been deleted by the remediation action
    /// </summary>
    [Serializable]
    public sealed class DeleteStatisticsDto
    {
        /// <summary>
        /// Number of files removed by the action.
        /// </summary>
        public required long Total { get; set; }
    }
}
