/*
 * Turns a projection of remediation counters into the workflow statistics shown for a scan. Only
 * remediations present in the scan's workflow snapshot produce a statistics object, so a counter
 * is reported only when the matching type and handling type are configured; everything else stays
 * null. Move and Copy entries also carry the destination storage read from the remediation's JSON
 * configuration, and they are left null when that cannot be read. Every result is stamped with the
 * calculation time in UTC.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal static class RemediationsStatisticsExtensions
{
  /// <summary>
  /// workflowSnapshotId is used only in warning messages. A snapshot with no workflow or no
  /// remediations leaves all statistics null and sets only the timestamp. Example: an Allowed/Move
  /// remediation with a readable destination plus a Blocked/Keep remediation give
  /// MovedAllowedStatistics with MoveAllowedCount and that destination, KeepBlockedStatistics with
  /// KeepBlockedCount, and null for the other nine.
  /// </summary>
  internal static WorkflowStatisticsDto ToWorkflowStatisticsDto(this RemediationsStatisticsProjectionDto remediationsStatistics, ScanWorkflowSnapshotCacheDto scanWorkflowSnapshot, string workflowSnapshotId)
  {
    TaggingStatisticsDto? taggingStatistics = null;
    KeepStatisticsDto keepAllowedStatistics = null;
    KeepStatisticsDto keepBlockedStatistics = null;
    KeepStatisticsDto keepSanitizedStatistics = null;
    MovedStatisticsDto movedAllowedStatistics = null;
    MovedStatisticsDto movedBlockedStatistics = null;
    MovedStatisticsDto movedSanitizedStatistics = null;
    MovedStatisticsDto copyAllowedStatistics = null;
    MovedStatisticsDto copyBlockedStatistics = null;
    DeleteStatisticsDto deleteAllowedStatistics = null;
    DeleteStatisticsDto deleteBlockedStatistics = null;

    // Each match overwrites its variable, so when several remediations map to the same slot, the
    // last one in the list wins.
    foreach (RemediationDto remediation in scanWorkflowSnapshot.Workflow?.Remediations ?? [])
    {
      switch (remediation.Type)
      {
          // Tag has no handling-type guard, so tagging is reported for any handling type.
          case RemediationType.Tag:
            taggingStatistics = new TaggingStatisticsDto { Total = remediationsStatistics.TaggingCount };
            break;
          // The case guards decide the slot. An Allowed or Blocked remediation whose handling type
          // matches none of the guards below falls through to the default branch and is logged.
          case RemediationType.Allowed when remediation.HandlingType == RemediationHandlingType.Keep:
            keepAllowedStatistics = new KeepStatisticsDto { Total = remediationsStatistics.KeepAllowedCount };
            break;
          case RemediationType.Blocked when remediation.HandlingType == RemediationHandlingType.Keep:
            keepBlockedStatistics = new KeepStatisticsDto { Total = remediationsStatistics.KeepBlockedCount };
            break;
          // Allowed sanitized and blocked sanitized share one counter, so either or both produce
          // the same KeepSanitizedCount.
          case RemediationType.AllowedSanitizedFileRemediation when remediation.HandlingType == RemediationHandlingType.Keep:
          case RemediationType.BlockedSanitized when remediation.HandlingType == RemediationHandlingType.Keep:
            keepSanitizedStatistics = new KeepStatisticsDto { Total = remediationsStatistics.KeepSanitizedCount };
            break;
          case RemediationType.Blocked when remediation.HandlingType == RemediationHandlingType.Delete:
            deleteBlockedStatistics = new DeleteStatisticsDto { Total = remediationsStatistics.DeleteBlockedCount };
            break;
          case RemediationType.Allowed when remediation.HandlingType == RemediationHandlingType.Delete:
            deleteAllowedStatistics = new DeleteStatisticsDto { Total = remediationsStatistics.DeleteAllowedCount };
            break;
          case RemediationType.Allowed when remediation.HandlingType == RemediationHandlingType.Move:
          {
            // This is null when the configuration does not deserialize or has no destination. In
            // that case the slot is set to null, which also clears a value set by an earlier
            // remediation of the same kind.
            var destinationStorageInformation = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediation.Configuration)?.DestinationStorageInformation;
            if (destinationStorageInformation is null)
            {
                Log.Warning("DestinationStorageInformation is null for MoveAllowed remediation in workflow snapshot {WorkflowSnapshotId}", workflowSnapshotId);
                movedAllowedStatistics = null;
            }
            else
            {
                movedAllowedStatistics = new MovedStatisticsDto { Total = remediationsStatistics.MoveAllowedCount, DestinationStorageInformation = destinationStorageInformation };
            }
            break;
          }
          case RemediationType.Blocked when remediation.HandlingType == RemediationHandlingType.Move:
          {
            var destinationStorageInformation = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediation.Configuration)?.DestinationStorageInformation;
            if (destinationStorageInformation is null)
            {
                Log.Warning("DestinationStorageInformation is null for MoveBlocked remediation in workflow snapshot {WorkflowSnapshotId}", workflowSnapshotId);
                movedBlockedStatistics = null;
            }
            else
            {
                movedBlockedStatistics = new MovedStatisticsDto { Total = remediationsStatistics.MoveBlockedCount, DestinationStorageInformation = destinationStorageInformation };
            }
            break;
          }
          // Sanitized remediations have a Move case but no Copy case, so a sanitized Copy
          // remediation reaches the default warning.
          case RemediationType.AllowedSanitizedFileRemediation when remediation.HandlingType == RemediationHandlingType.Move:
          case RemediationType.BlockedSanitized when remediation.HandlingType == RemediationHandlingType.Move:
          {
            var destinationStorageInformation = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediation.Configuration)?.DestinationStorageInformation;
            if (destinationStorageInformation is null)
            {
                Log.Warning("DestinationStorageInformation is null for MoveSanitized remediation in workflow snapshot {WorkflowSnapshotId}", workflowSnapshotId);
                movedSanitizedStatistics = null;
            }
            else
            {
              movedSanitizedStatistics = new MovedStatisticsDto { Total = remediationsStatistics.MoveSanitizedCount, DestinationStorageInformation = destinationStorageInformation };
            }
            break;
          }
          // Copy statistics reuse MovedStatisticsDto, pairing CopyAllowedCount with the
          // destination from the same move/copy configuration.
          case RemediationType.Allowed when remediation.HandlingType == RemediationHandlingType.Copy:
          {
            var destinationStorageInformation = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediation.Configuration)?.DestinationStorageInformation;
            if (destinationStorageInformation is null)
            {
              Log.Warning("DestinationStorageInformation is null for CopyAllowed remediation in workflow snapshot {WorkflowSnapshotId}", workflowSnapshotId);
              copyAllowedStatistics = null;
            }
            else
            {
              copyAllowedStatistics = new MovedStatisticsDto { Total = remediationsStatistics.CopyAllowedCount, DestinationStorageInformation = destinationStorageInformation };
            }
            break;
          }
          case RemediationType.Blocked when remediation.HandlingType == RemediationHandlingType.Copy:
          {
            var destinationStorageInformation = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediation.Configuration)?.DestinationStorageInformation;
            if (destinationStorageInformation is null)
            {
              Log.Warning("DestinationStorageInformation is null for CopyBlocked remediation in workflow snapshot {WorkflowSnapshotId}", workflowSnapshotId);
              copyBlockedStatistics = null;
            }
            else
            {
              copyBlockedStatistics = new MovedStatisticsDto { Total = remediationsStatistics.CopyBlockedCount, DestinationStorageInformation = destinationStorageInformation };
            }
            break;
          }
          // These types produce no statistics and are skipped silently, unlike unmatched
          // combinations, which reach the default branch.
          case RemediationType.DeepCdr:
          case RemediationType.CleanupEmptyFolders:
          case RemediationType.ScanAllVersions:
          case RemediationType.ScanAllContentTypes:
            break;
          default:
            Log.Warning("Unhandled remediation type {RemediationType} with handling type {RemediationHandlingType} in workflow snapshot {WorkflowSnapshotId}",
                remediation.Type, remediation.HandlingType, workflowSnapshotId);
            break;
      }
    }

    // Properties not matched by any remediation stay null rather than zero.
    return new WorkflowStatisticsDto
    {
      TaggingStatistics = taggingStatistics,
      KeepAllowedStatistics = keepAllowedStatistics,
      KeepBlockedStatistics = keepBlockedStatistics,
      KeepSanitizedStatistics = keepSanitizedStatistics,
      MovedAllowedStatistics = movedAllowedStatistics,
      MovedBlockedStatistics = movedBlockedStatistics,
      MovedSanitizedStatistics = movedSanitizedStatistics,
      CopyAllowedStatistics = copyAllowedStatistics,
      CopyBlockedStatistics = copyBlockedStatistics,
      DeleteAllowedStatistics = deleteAllowedStatistics,
      DeleteBlockedStatistics = deleteBlockedStatistics,
      LastCalculatedStatisticsTime = DateTime.UtcNow,
    };
  }
}
