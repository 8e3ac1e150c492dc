/*
 * Builds a new scan entity from an add-scan request. It gives the scan and its execution fresh
 * time-ordered version 7 ids and starts both discovery and scanning in the queued state.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service
{
    internal static class ScanConverter
    {
        public static Scan Convert(AddScanDto scanDto)
        {
            // Real-time fields are read from the request's real-time config only for real-time
            // scans, so the config can be absent for other types. For those, handling defaults to
            // Kick, enabled to false and the start date to DateTime.MinValue. A real-time scan
            // with no start date also gets MinValue.
            return new Scan()
            {
                Id = Guid.CreateVersion7().ToString(),
                ExecutionId = Guid.CreateVersion7().ToString(),
                StorageId = scanDto.StorageId,
                Name = scanDto.Name,
                ScanScheduleId = scanDto.ScanScheduleId,
                UserId = scanDto.UserId,
                ScanType = scanDto.ScanType,
                StartTime = scanDto.StartTime,
                ScanPartition = scanDto.ScanPartition,
                WorkflowId = scanDto.WorkflowId,
                DiscoveryState = DiscoveryState.QUEUED,
                ScanningState = ScanningState.QUEUED,
                Priority = scanDto.Priority,
                RealTimeHandlingType = scanDto.ScanType == ScanType.RealTime ? scanDto.ScanConfigDto.RealTimeScanConfig.HandlingType : RealTimeHandlingType.Kick,
                RealTimeIsEnabled = scanDto.ScanType == ScanType.RealTime && scanDto.ScanConfigDto.RealTimeScanConfig.IsEnabled,
                RealTimeStartDate = scanDto.ScanType == ScanType.RealTime ? scanDto.ScanConfigDto.RealTimeScanConfig.StartDate.GetValueOrDefault(DateTime.MinValue) : DateTime.MinValue,
                AdditionalProperties = scanDto.AdditionalProperties,
            };
        }
    }
}
