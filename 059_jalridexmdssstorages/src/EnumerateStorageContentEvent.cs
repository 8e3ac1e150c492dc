/*
 * Bus request to enumerate one storage's content, naming the storage by string and carrying the
 * protocol, the JSON Content and the account credentials.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Text.Json;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class EnumerateStorageContentEvent : EventBusInternalMessage
{
    public required ProtocolType ProtocolType { get; set; }
    public required string Storage { get; set; }
    public required JsonElement Content { get; set; }
    public required AccountMessage AccountMessage { get; set; }
}
