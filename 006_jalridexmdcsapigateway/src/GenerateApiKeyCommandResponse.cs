/*
 * Result of generating a key. Only Value is a data member, so Result stays internal to the
 * gateway.
 */
using System.Runtime.Serialization;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class GenerateApiKeyCommandResponse : RestResponse
    {
        internal enum ResultType
        {
            Success,
            FailedGenerateApiKey
        }

        internal ResultType Result { get; init; }

        [DataMember] public string? Value { get; set; }
    }
}
