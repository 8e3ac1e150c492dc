using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Response with 200 status code and <see cref="CorePool"/>
/// </summary>
[DataContract]
public sealed class GetCorePoolQueryResponse : RestResponse
{
    /// <summary>
    /// Core pool details
    /// </summary>
    [DataMember]
    public CorePoolDto CorePool { get; set; }

    /// <summary>
    /// Defines the given result
    /// </summary>
    internal enum ResultType
    {
        /// <summary>
        /// Internal result code used for mapping the HTTP response. It is not a DataMember, so it
        /// is not serialized.
        /// </summary>
        Success,
        NotFound,
    }

    /// <summary>
    /// init-only; the handler sets it once when the response is created.
    /// </summary>
    internal ResultType Result { get; init; }
}
