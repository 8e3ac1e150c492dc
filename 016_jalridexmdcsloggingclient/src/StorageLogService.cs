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
        public StorageLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
            : base(eventBusFactory, eventBusTenantProvider)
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
            StorageLog StorageLogInfo = CreateLog(storage, StorageLogAction.Add, user, AuditLogLevel.Info);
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
            StorageLog StorageLogInfo = CreateLog(storage, StorageLogAction.Update, user, AuditLogLevel.Info);
           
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
            StorageLog StorageLogInfo = CreateLog(storage, StorageLogAction.Delete, user, AuditLogLevel.Info);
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
        public async Task LogRtpScan(NewFilesScanConfig rtpScanConfig, RtpScanAction action, Storage storage, User user, CancellationToken cancellationToken = default)
        {
            // The first argument's type selects the RtpScanLog overload.
            RtpScanLog rtpScanLogInfo = CreateLog(rtpScanConfig, action, storage, user, AuditLogLevel.Info);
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
            DeepCdrRemediationLog deepCdrRemediationLogInfo = CreateLog(deepCdrConfig, action, storage, user, AuditLogLevel.Info);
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
            MoveDeleteLog moveDeleteLogInfo = CreateLog(moveDeleteRemediationConfig, action, storage, storageToMoveFiles, user, AuditLogLevel.Info);
            await PublishAddLogEvent(moveDeleteLogInfo, cancellationToken).ConfigureAwait(false);
        }
    }
}
