/*
 * Result of listing keys. ApiKeys is a serialized data member holding DTOs with decrypted values,
 * while Result stays internal.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class GetApiKeysByUserIdQueryResponse : RestResponse
    {
        internal enum ResultType
        {
            Success,
            FailedUserNotFound,
        }

        internal ResultType Result { get; init; }

        /// <summary>
        /// Set from a Select over an already materialized list. It is null when the user was not
        /// found.
        /// </summary>
        [DataMember] public IEnumerable<ApiKeyDto>? ApiKeys { get; set; }
    }
}
