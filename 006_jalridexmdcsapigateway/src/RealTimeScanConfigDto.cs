using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     RTP configuration.
/// </summary>
[DataContract]
public sealed class RealTimeScanConfigDto
{
    #region Auto properties

    /// <summary>
    ///     Indicates if Real-Time Protection is enabled or not.
    /// </summary>
    [DataMember]
    public bool? IsEnabled
    {
        // Nullable so a request can leave a setting out; null means not supplied, not false.
        get;
        set;
    }

    /// <summary>
    ///     Real-Time Protection handling type
    /// </summary>
    [DataMember]
    public RealTimeHandlingTypeDto? HandlingType
    {
        // Null leaves the handling type unspecified in the request.
        get;
        set;
    }

    #endregion
}
