using System;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents a message about a storage type.
/// </summary>
[Serializable]
public sealed class StorageTypeMessage {
	/// <summary>
	/// The vendor type is a plain int with no range check.
	/// </summary>
	public StorageTypeMessage(ProtocolType protocolType, int vendorType) {
		ProtocolType = protocolType;
		VendorType = vendorType;
	}

	/// <summary>
	/// Gets or sets the protocol type.
	/// </summary>
	/// <value>The protocol type.</value>
	public ProtocolType ProtocolType { get; set; }

	/// <summary>
	/// Gets or sets the vendor type.
	/// </summary>
	/// <value>The vendor type.</value>
	public int VendorType { get; set; }
}
