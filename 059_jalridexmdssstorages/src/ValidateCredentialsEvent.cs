/*
 * Bus request to validate credentials for a protocol and vendor, where the credentials may come as
 * a string, as file content, or not at all.
 */
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdss.storages;

[Serializable]
public class ValidateCredentialsEvent : EventBusInternalMessage
{
    public required ProtocolType ProtocolType { get; set; }
    public string? Credentials { get; set; }
    public string? ContentOfCredentialsFile { get; set; }
    public required VendorType VendorType { get; set; }
}
