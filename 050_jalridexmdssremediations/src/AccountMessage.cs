using jalridex.mdcs.common;


namespace jalridex.mdss.remediations;

/// <summary>
/// All members are required, so partial construction fails to compile.
/// </summary>
public sealed class AccountMessage {
	public required string Id { get; set; }

	public required string Name { get; set; }

	public required string Description { get; set; }

	/// <summary>
	/// Gets a JSON string containing the key value pairs required to establish a connection with the storage location using SDKs.
	/// </summary>
	public required string Credentials { get; set; }

	/// <summary>
	/// Gets the type of the protocol.
	/// </summary>
	public required ProtocolType ProtocolType { get; set; }

	/// <summary>
	/// Gets a value indicating whether "Auto-discover" metadata will be sent by the Controller.
	/// </summary>
	public required bool AutoDiscovery { get; set; }

	/// <summary>
	/// For GoogleDrive, Box, Office365 accounts, this value is derived from the autodiscovery path for the account.
	/// For other types of accounts, this value is empty.
	/// </summary>
	public required string AutodiscoveryDestinationGroupId { get; set; }
}
