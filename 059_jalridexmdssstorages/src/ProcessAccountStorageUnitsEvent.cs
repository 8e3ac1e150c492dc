using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class ProcessAccountStorageUnitsEvent : EventBusInternalMessage
{
    public required string Credentials { get; set; }
    public required string GroupId { get; set; }
    public required string AccountId { get; set; }
    /// <summary>
    /// Storage units of one account to be processed together.
    /// </summary>
    public required IEnumerable<StorageMessage> Storages { get; set; }
    /// <summary>
    /// Sent by the storages service; null when the account's autodiscovery names no vendor.
    /// </summary>
    public VendorType? VendorType { get; set; }
}
