/*
 * Audit contract for scans: LogAction records a scan action with its handler result and user,
 * optionally with the workflow and storage involved, both defaulting to null. LogRtpAction records
 * an RTP scan action with its configuration request, storage and an explicit audit level.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal interface IScanLogService
{
    Task LogAction(Scan scan,
                   ScanLogAction logAction,
                   HandlerResponse response,
                   UserInfo userInfo,
                   WorkflowDto workflow = null,
                   StorageDto storage = null,
                   CancellationToken cancellationToken = default);

    Task LogRtpAction(Scan scan,
                      ConfigureRtpScanCommandRequest configureRtpScanCommandRequest,
                      RtpScanLog.RtpScanAction logAction,
                      UserInfo userInfo,
                      StorageDto storage,
                      AuditLogLevel auditLogLevel,
                      CancellationToken cancellationToken = default);
}
