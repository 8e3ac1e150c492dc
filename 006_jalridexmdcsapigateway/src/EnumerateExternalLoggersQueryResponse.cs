/*
 * Serializable reply with a result and logger DTOs. Entries is set only on success and stays null
 * on the error path despite its null! initializer.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class EnumerateExternalLoggersQueryResponse : RestResponse
{
    public enum ResultType
    {
        Success,
        Error,
        InternalError
    }
    [DataMember] public ResultType Result { get; set; }
    [DataMember]
    public IEnumerable<ExternalLoggerConfigDto> Entries { get; set; } = null!;
}
