using jalridex.mdcs.models;
using jalridex.mdss.eventbus.common;
using System;
using System.Threading.Tasks;

using static jalridex.mdcs.models.StorageLog;
using static jalridex.mdcs.models.RtpScanLog;
using static jalridex.mdcs.models.DeepCdrRemediationLog;
using static jalridex.mdcs.models.MoveDeleteLog;

namespace jalridex.mdcs.logging.client
{
    /// <summary>
    /// Storage Log Service (Log events related to Storage stuff)
    /// </summary>
    public sealed class StorageLogService : LogService, IStorageLogService
    {
        /// <summary>
        /// Every storage-related event here is logged at INFO; no method in this service takes a
        /// result or a level.
        /// </summary>
        public StorageLogService(IEventBusFactory eventBusFactory)
            : base(eventBusFactory)
        { 
        }

        /// <summary>
        /// Add storage log event
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task LogAddStorage(jalridex.mdcs.models.Storage storage, User user, CancellationToken cancellationToken = default)
        {
            // The static usings bring in several CreateLog overloads, and the argument types
            // decide which one is called; this call uses the storage one.
            StorageLogInfo StorageLogInfo = CreateLog(storage, StorageLogAction.ADD, user, AuditLogLevel.INFO);
            await PublishAddLogEvent(StorageLogInfo, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Update storage log event
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task LogUpdateStorage(jalridex.mdcs.models.Storage storage, User user, CancellationToken cancellationToken = default)
        {
            // Updates are recorded with the EDIT action.
            StorageLogInfo StorageLogInfo = CreateLog(storage, StorageLogAction.EDIT, user, AuditLogLevel.INFO);
           
            // Publishing waits until the entry is fully built.
            await PublishAddLogEvent(StorageLogInfo, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Remove storage log event
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task LogRemoveStorage(jalridex.mdcs.models.Storage storage, User user, CancellationToken cancellationToken = default)
        {
            // Removal is recorded with the DELETE action, always at INFO.
            StorageLogInfo StorageLogInfo = CreateLog(storage, StorageLogAction.DELETE, user, AuditLogLevel.INFO);
            await PublishAddLogEvent(StorageLogInfo, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Log Real Time Scan Event
        /// </summary>
        /// <param name="rtpScanConfig"></param>
        /// <param name="action"></param>
        /// <param name="storage"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task LogRtpScan(RealTimeScanConfig rtpScanConfig, RtpScanAction action, Storage storage, User user, CancellationToken cancellationToken = default)
        {
            // The first argument's type selects the RtpScanLog overload.
            RtpScanLogInfo rtpScanLogInfo = CreateLog(rtpScanConfig, action, storage, user, AuditLogLevel.INFO);
            await PublishAddLogEvent(rtpScanLogInfo, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Log Deep CDR event
        /// </summary>
        /// <param name="deepCdrConfig"></param>
        /// <param name="action"></param>
        /// <param name="storage"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task LogDeepCdr(DeepCdrConfig deepCdrConfig, DeepCdrAction action, Storage storage, User user, CancellationToken cancellationToken = default)
        {
            // The DeepCdrConfig argument selects the DeepCdrRemediationLog overload.
            DeepCdrRemediationLogInfo deepCdrRemediationLogInfo = CreateLog(deepCdrConfig, action, storage, user, AuditLogLevel.INFO);
            await PublishAddLogEvent(deepCdrRemediationLogInfo, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Log move delete event
        /// </summary>
        /// <param name="moveDeleteRemediationConfig"></param>
        /// <param name="action"></param>
        /// <param name="storage"></param>
        /// <param name="storageToMoveFiles"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task LogMoveDelete(MoveDeleteRemediationConfig moveDeleteRemediationConfig, MoveDeleteAction action, Storage storage, string? storageToMoveFiles, User user, CancellationToken cancellationToken = default)
        {
            // storageToMoveFiles may be null and is passed on unchanged.
            MoveDeleteLogInfo moveDeleteLogInfo = CreateLog(moveDeleteRemediationConfig, action, storage, storageToMoveFiles, user, AuditLogLevel.INFO);
            await PublishAddLogEvent(moveDeleteLogInfo, cancellationToken).ConfigureAwait(false);
        }
    }
}
