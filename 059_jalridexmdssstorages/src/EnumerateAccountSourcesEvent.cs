/*
 * Bus request to list an account's sources, passing the protocol, vendor, account credentials and
 * an arbitrary JSON Content element.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Text.Json;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class EnumerateAccountSourcesEvent : EventBusInternalMessage
{
    public required ProtocolType ProtocolType { get; set; }
    public required VendorType VendorType { get; set; }
    public required JsonElement Content { get; set; }
    public required AccountMessage AccountMessage { get; set; }
}
