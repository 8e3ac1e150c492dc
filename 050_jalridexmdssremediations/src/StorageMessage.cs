using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents a message about a target storage.
/// </summary>
[Serializable]
public class StorageMessage {
	/// <summary>
	/// No validation; callers must supply every value themselves.
	/// </summary>
	public StorageMessage(
		string name, string id, string clientId, StorageTypeMessage storageType) {
		Name = name;
		Id = id;
		ClientId = clientId;
		StorageType = storageType;
	}

	/// <summary>
	/// Gets or sets the name of the storage.
	/// </summary>
	/// <value>The name of the storage.</value>
	public string Name { get; set; }

	/// <summary>
	/// Gets or sets the ID of the storage.
	/// </summary>
	/// <value>The ID of the storage.</value>
	public string Id { get; set; }

	public string ClientId { get; set; }

	/// <summary>
	/// Gets or sets the storage type message.
	/// </summary>
	/// <value>The storage type message.</value>
	public StorageTypeMessage StorageType { get; set; }

	/// <summary>
	/// Gets or sets the protocol-specific source description (JSON), as the storages service keeps it.
	/// </summary>
	public string Source { get; set; }

	/// <summary>
	/// Gets or sets the ID of the account the storage belongs to.
	/// </summary>
	public string AccountId { get; set; }
}
