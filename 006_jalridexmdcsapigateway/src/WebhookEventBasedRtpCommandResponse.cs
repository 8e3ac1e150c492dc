using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     Webhook event based rtp command response.
/// </summary>
[DataContract]
public sealed class WebhookEventBasedRtpCommandResponse : RestResponse
{
    #region Init properties

    /// <summary>
    /// Internal, so it is not serialized; the caller uses it to choose the response status.
    /// </summary>
    internal ResultType Result
    {
        get;
        init;
    }

    #endregion

    #region Auto properties

    /// <summary>
    ///     Correlation id.
    /// </summary>
    [DataMember]
    public string CorrelationId
    {
        get;
        set;
    } = null!;

    #endregion

    #region Public types

    /// <summary>
    /// Failed covers an invalid licence or invalid metadata; NotFound also covers real-time
    /// settings that do not allow event-based handling.
    /// </summary>
    internal enum ResultType
    {
        /// <summary>
        ///     Webhook triggered successfully.
        /// </summary>
        Success = 0,

        /// <summary>
        ///     The license is not valid or the metadata is not valid JSON.
        /// </summary>
        Failed = 1,

        /// <summary>
        ///     The storage or its real-time scan was not found, or the storage is not set up for event-based real-time processing.
        /// </summary>
        NotFound = 2
    }

    #endregion
}
