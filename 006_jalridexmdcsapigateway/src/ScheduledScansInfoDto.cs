using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     Gets schedule scans info.
/// </summary>
[DataContract]
public sealed class ScheduledScansInfoDto : RestResponse
{
    #region Auto properties

    /// <summary>
    ///     Next scheduled scan. Can be null even if there are scheduled scans.
    /// </summary>
    [DataMember]
    public ScanScheduleDto NextScheduledScan
    {
        // Null does not mean zero; check ScheduledScansCount for the number of scheduled scans.
        get;
        set;
    }

    /// <summary>
    ///     Number of total next scheduled scans
    /// </summary>
    [DataMember]
    public int ScheduledScansCount
    {
        get;
        set;
    }

    #endregion

    #region Init properties

    /// <summary>
    /// Internal and not a data member, so it never reaches the client and only steers the response
    /// status.
    /// </summary>
    internal ResultType Result
    {
        get;
        init;
    }

    #endregion

    #region Public types

    /// <summary>
    /// StorageNotFound is the only failure this type reports.
    /// </summary>
    internal enum ResultType
    {
        /// <summary>
        ///     The operation was completed successfully.
        /// </summary>
        Success = 0,

        /// <summary>
        ///     The storage was not found.
        /// </summary>
        StorageNotFound = 1
    }

    #endregion
}
