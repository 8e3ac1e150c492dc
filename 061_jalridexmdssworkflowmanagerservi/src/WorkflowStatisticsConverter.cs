/*
 * Converts workflow statistics between the stored entity and the transport object in both
 * directions. There are eleven categories: tagging; moved and copied, each allowed or blocked,
 * plus moved sanitized; deleted allowed or blocked; and kept allowed, blocked or sanitized. Each
 * is copied as its own nested object, carrying the total and, for the move and copy categories,
 * the destination storage information. A null category stays null on the other side instead of
 * becoming an empty object, so "absent" and "zero total" remain distinct. The entity also carries
 * an id and a snapshot link, which only the reverse conversion sets.
 */
using jalridex.mdss.core.infrastructure;


namespace jalridex.mdss.workflowmanager.service
{
    internal static class WorkflowStatisticsConverter
    {
        /// <summary>
        /// This method is not an extension method and takes no ids. The entity's id and snapshot id
        /// are left out of the result, which carries only the category objects and the last
        /// calculation time.
        /// </summary>
        public static WorkflowStatisticsDto Convert(WorkflowStatistics workflowStatistics)
        {
            // Every category uses the same null check. For example, an entity with only
            // DeleteBlockedStatistics set, holding a total of 3, gives a result whose
            // DeleteBlockedStatistics.Total is 3 and whose other ten categories are null. The copy
            // categories reuse the move statistics type, so moved and copied results share one
            // shape.
            return new WorkflowStatisticsDto
            {
                TaggingStatistics = workflowStatistics.TaggingStatistics is null ? null : new TaggingStatisticsDto
                {
                    Total = workflowStatistics.TaggingStatistics.Total
                },
                MovedAllowedStatistics = workflowStatistics.MovedAllowedStatistics is null ? null : new MovedStatisticsDto
                {
                    Total = workflowStatistics.MovedAllowedStatistics.Total,
                    DestinationStorageInformation = workflowStatistics.MovedAllowedStatistics.DestinationStorageInformation
                },
                CopyAllowedStatistics = workflowStatistics.CopyAllowedStatistics is null ? null : new MovedStatisticsDto
                {
                    Total = workflowStatistics.CopyAllowedStatistics.Total,
                    DestinationStorageInformation = workflowStatistics.CopyAllowedStatistics.DestinationStorageInformation
                },
                MovedBlockedStatistics = workflowStatistics.MovedBlockedStatistics is null ? null : new MovedStatisticsDto
                {
                    Total = workflowStatistics.MovedBlockedStatistics.Total,
                    DestinationStorageInformation = workflowStatistics.MovedBlockedStatistics.DestinationStorageInformation
                },
                CopyBlockedStatistics = workflowStatistics.CopyBlockedStatistics is null ? null : new MovedStatisticsDto
                {
                    Total = workflowStatistics.CopyBlockedStatistics.Total,
                    DestinationStorageInformation = workflowStatistics.CopyBlockedStatistics.DestinationStorageInformation
                },
                MovedSanitizedStatistics = workflowStatistics.MovedSanitizedStatistics is null ? null : new MovedStatisticsDto
                {
                    Total = workflowStatistics.MovedSanitizedStatistics.Total,
                    DestinationStorageInformation = workflowStatistics.MovedSanitizedStatistics.DestinationStorageInformation
                },
                DeleteAllowedStatistics = workflowStatistics.DeleteAllowedStatistics is null ? null : new DeleteStatisticsDto
                {
                    Total = workflowStatistics.DeleteAllowedStatistics.Total
                },
                DeleteBlockedStatistics = workflowStatistics.DeleteBlockedStatistics is null ? null : new DeleteStatisticsDto
                {
                    Total = workflowStatistics.DeleteBlockedStatistics.Total
                },
                KeepAllowedStatistics = workflowStatistics.KeepAllowedStatistics is null ? null : new KeepStatisticsDto
                {
                    Total = workflowStatistics.KeepAllowedStatistics.Total
                },
                KeepBlockedStatistics = workflowStatistics.KeepBlockedStatistics is null ? null : new KeepStatisticsDto
                {
                    Total = workflowStatistics.KeepBlockedStatistics.Total
                },
                KeepSanitizedStatistics = workflowStatistics.KeepSanitizedStatistics is null ? null : new KeepStatisticsDto
                {
                    Total = workflowStatistics.KeepSanitizedStatistics.Total
                },
                LastCalculatedStatisticsTime = workflowStatistics.LastCalculatedStatisticsTime
            };
        }


        /// <summary>
        /// The id and snapshot id come from the caller and link the new statistics record to a scan
        /// workflow snapshot, since the transport object supplies neither.
        /// </summary>
        public static WorkflowStatistics Convert(this WorkflowStatisticsDto workflowStatisticsDto, string id, string snapshotId)
        {
            // Categories are rebuilt with the same null-preserving rule as the forward conversion,
            // and the copy categories again use the move statistics type. The last calculation
            // time is passed through unchanged. Converting to the transport form and back
            // therefore returns the same totals and destination information, with the ids given
            // here.
            return new WorkflowStatistics
            {
                Id = id,
                ScanWorkflowSnapshotId = snapshotId,
                TaggingStatistics = workflowStatisticsDto.TaggingStatistics is null ? null : new TaggingStatistics
                {
                    Total = workflowStatisticsDto.TaggingStatistics.Total
                },
                MovedAllowedStatistics = workflowStatisticsDto.MovedAllowedStatistics is null ? null : new MovedStatistics
                {
                    Total = workflowStatisticsDto.MovedAllowedStatistics.Total,
                    DestinationStorageInformation = workflowStatisticsDto.MovedAllowedStatistics.DestinationStorageInformation
                },
                CopyAllowedStatistics = workflowStatisticsDto.CopyAllowedStatistics is null ? null : new MovedStatistics
                {
                    Total = workflowStatisticsDto.CopyAllowedStatistics.Total,
                    DestinationStorageInformation = workflowStatisticsDto.CopyAllowedStatistics.DestinationStorageInformation
                },
                MovedBlockedStatistics = workflowStatisticsDto.MovedBlockedStatistics is null ? null : new MovedStatistics
                {
                    Total = workflowStatisticsDto.MovedBlockedStatistics.Total,
                    DestinationStorageInformation = workflowStatisticsDto.MovedBlockedStatistics.DestinationStorageInformation
                },
                CopyBlockedStatistics = workflowStatisticsDto.CopyBlockedStatistics is null ? null : new MovedStatistics
                {
                    Total = workflowStatisticsDto.CopyBlockedStatistics.Total,
                    DestinationStorageInformation = workflowStatisticsDto.CopyBlockedStatistics.DestinationStorageInformation
                },
                MovedSanitizedStatistics = workflowStatisticsDto.MovedSanitizedStatistics is null ? null : new MovedStatistics
                {
                    Total = workflowStatisticsDto.MovedSanitizedStatistics.Total,
                    DestinationStorageInformation = workflowStatisticsDto.MovedSanitizedStatistics.DestinationStorageInformation
                },
                DeleteAllowedStatistics = workflowStatisticsDto.DeleteAllowedStatistics is null ? null : new DeleteStatistics
                {
                    Total = workflowStatisticsDto.DeleteAllowedStatistics.Total
                },
                DeleteBlockedStatistics = workflowStatisticsDto.DeleteBlockedStatistics is null ? null : new DeleteStatistics
                {
                    Total = workflowStatisticsDto.DeleteBlockedStatistics.Total
                },
                KeepAllowedStatistics = workflowStatisticsDto.KeepAllowedStatistics is null ? null : new KeepStatistics
                {
                    Total = workflowStatisticsDto.KeepAllowedStatistics.Total
                },
                KeepBlockedStatistics = workflowStatisticsDto.KeepBlockedStatistics is null ? null : new KeepStatistics
                {
                    Total = workflowStatisticsDto.KeepBlockedStatistics.Total
                },
                KeepSanitizedStatistics = workflowStatisticsDto.KeepSanitizedStatistics is null ? null : new KeepStatistics
                {
                    Total = workflowStatisticsDto.KeepSanitizedStatistics.Total
                },
                LastCalculatedStatisticsTime = workflowStatisticsDto.LastCalculatedStatisticsTime
            };
        }
        
    }
}
