/*
 * Event holding the data that account autodiscovery starts from: the account ID, protocol type,
 * credentials string and group ID, all required, plus an optional vendor type.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class StartAccountAutodiscoveryEvent : EventBusInternalMessage
{
    public required string AccountId { get; set; }
    public required StorageProtocolType ProtocolType { get; set; }
    public required string Credentials { get; set; }
    public required string GroupId { get; set; }
    public StorageVendorType? VendorType { get; set; }
}
