using System;
using System.Collections.Generic;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents a Metadefender message about an object to be processed.
/// </summary>
[Serializable]
public sealed class ObjectMessage {
	/// <summary>
	/// Gets or sets the ID of the object.
	/// </summary>
	/// <value>The ID of the object.</value>
	public string Id { get; set; }

	/// <summary>
	/// Gets or sets the name of the object.
	/// </summary>
	/// <value>The name of the object.</value>
	public string Name { get; set; }

	/// <summary>
	/// Gets or sets the path of the object.
	/// </summary>
	/// <value>The path of the object.</value>
	public string Path { get; set; }

	/// <summary>
	/// Gets or sets the hash of the object.
	/// </summary>
	/// <value>The hash of the object.</value>
	public string Hash { get; set; }

	/// <summary>
	/// Gets or sets the last date the object was modified.
	/// </summary>
	/// <value>The last date the object was modified.</value>
	public DateTime LastModified { get; set; }

	/// <summary>
	/// Gets or sets the ID of the scan.
	/// </summary>
	/// <value>The ID of the scan.</value>
	public string ScanId { get; set; }

	/// <summary>
	/// Gets or sets the size of the object.
	/// </summary>
	/// <value>The size of the object.</value>
	public long Size { get; set; }

	/// <summary>
	/// Gets the <i>postprocess</i> or <i>preprocess</i> actions to be performed for the file.
	/// They are determined based on the scan configuration.
	/// </summary>
	public IList<ObjectTriggeredAction> ObjectTriggeredActions { get; init; }

	/// <summary>
	/// Gets the remediations to be performed for the file.
	/// </summary>
	public IList<ObjectMessageRemediationAction> ObjectRemediationActions { get; init; }

	/// <summary>
	/// Gets or sets the metadata of the storage in which the file is found.
	/// </summary>
	/// <value>The metadata of the file storage.</value>
	public string ObjectStorageMetadata { get; set; }

	/// <summary>
	/// The relative path to the file, adjusted for display.
	/// </summary>
	public string PathForDisplay { get; set; }
}
