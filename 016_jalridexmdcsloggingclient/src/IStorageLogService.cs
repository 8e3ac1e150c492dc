using jalridex.mdcs.models;
using System.Threading.Tasks;

namespace jalridex.mdcs.logging.client
{
    /// <summary>
    /// Storage Log Service
    /// </summary>
    public interface IStorageLogService
    {
        /// <summary>
        /// Add Storage log event
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task LogAddStorage(Storage storage, User user, CancellationToken cancellationToken = default);

        /// <summary>
        /// Remove storage log event
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task LogRemoveStorage(Storage storage, User user, CancellationToken cancellationToken = default);

        /// <summary>
        /// Update Storage log event
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task LogUpdateStorage(Storage storage, User user, CancellationToken cancellationToken = default);

        /// <summary>
        /// Log Real Time Scan Event
        /// </summary>
        /// <param name="rtpScanConfig"></param>
        /// <param name="action"></param>
        /// <param name="storage"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task LogRtpScan(NewFilesScanConfig rtpScanConfig, RtpScanLog.RtpScanAction action, Storage storage, User user, CancellationToken cancellationToken = default);

        /// <summary>
        /// Log Deep CDR event
        /// </summary>
        /// <param name="deepCdrConfig"></param>
        /// <param name="action"></param>
        /// <param name="storage"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task LogDeepCdr(DeepCdrConfig deepCdrConfig, DeepCdrRemediationLog.DeepCdrAction action, Storage storage, User user, CancellationToken cancellationToken = default);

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
        Task LogMoveDelete(MoveDeleteRemediationConfig moveDeleteRemediationConfig, MoveDeleteLog.MoveDeleteAction action, Storage storage, string? storageToMoveFiles, User user, CancellationToken cancellationToken = default);
    }
}
