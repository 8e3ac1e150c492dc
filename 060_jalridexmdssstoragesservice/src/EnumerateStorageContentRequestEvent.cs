/*
 * Bus request message with a required StorageId and a required raw JsonElement Content, which,
 * unlike the query messages' Content, cannot be null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class EnumerateStorageContentRequestEvent : EventBusInternalMessage
{
    public required string StorageId { get; set; }

    public required JsonElement Content { get; set; }
}
