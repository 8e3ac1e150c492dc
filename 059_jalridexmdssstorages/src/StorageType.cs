/*
 * Storage type descriptor holding a name and three integer codes for category, protocol and
 * vendor.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class StorageType (string name, int categoryType, int protocolType, int vendorType)
{
    /// <summary>
    /// A null name throws ArgumentNullException in the constructor, but the setter does no such
    /// check.
    /// </summary>
    public string Name { get; set; } = name ?? throw new ArgumentNullException(nameof(name));
    public int CategoryType { get; set; } = categoryType;
    public int ProtocolType { get; set; } = protocolType;
    public int VendorType { get; set; } = vendorType;
}
