/*
 * Partial account update in which every field is nullable, so a null can mark a field the caller
 * didn't supply, unlike AccountInformation's required members.
 */
using System;

namespace jalridex.mdss.storages;

[Serializable]
public class UpdateAccountInformation
{
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? Credentials { get; set; }
    public string? ContentOfCredentialsFile { get; set; }
    public ProtocolType? ProtocolType { get; set; }
    public bool? AutoDiscovery { get; set; }
    public string? GroupId { get; set; }
    public VendorType? VendorType { get; set; }
}
