/*
 * Account settings payload: name, description, protocol, vendor, autodiscovery flag and group are
 * required, while the credentials, given as a string or as file content, are optional.
 */
using System;
using System.Collections.Generic;

namespace jalridex.mdss.storages;

[Serializable]
public class AccountInformation
{
    public required string Name { get; set; }
    public required string Description { get; set; }
    public string? Credentials { get; set; }
    public string? ContentOfCredentialsFile { get; set; }
    public required ProtocolType ProtocolType { get; set; }
    public required bool AutoDiscovery { get; set; }
    public required string GroupId { get; set; }
    /// <summary>
    /// May be null, so readers must check before enumerating.
    /// </summary>
    public IEnumerable<string>? StorageIds { get; set; }
    public required VendorType VendorType { get; set; }
}
