/*
 * Result of a content enumeration: it adds the items returned by the RPC reply, which stay null
 * unless the reply succeeded.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class EnumerateStorageContentCommandResponse : mdcs.common.HandlerResponse
{
    public IEnumerable<JsonElement>? ContentCollection { get; set; }
}
