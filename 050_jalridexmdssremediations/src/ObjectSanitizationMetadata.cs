using System;

namespace jalridex.mdss.remediations;

[Serializable]
#pragma warning disable CS0618, CA1805
public sealed class ObjectSanitizationMetadata {
	/// <summary>
	/// Carries the scan instance details, including the session cookie the Deep CDR and Dynamic
	/// Rescan paths need.
	/// </summary>
	public required ScanInstanceMessage ScanInstanceMessage { get; set; }

	public required string ScanDataId { get; set; }

	public required string SanitizedObjectMetadata { get; set; }

	/// <summary>
	/// Only a flag; moving the sanitized object is left to whoever reads this metadata.
	/// </summary>
	public bool ShouldMoveSanitizedObject { get; set; }

	public bool ShouldReplaceOriginalObject { get; set; }

	public required string ObjectNameWithFolderStructure { get; set; }

	/// <summary>
	/// Optional, unlike the required metadata strings above.
	/// </summary>
	public string TagMetadata { get; set; }

	/// <summary>
	/// The sanitized result object found by calling the GetPreProcess API.
	/// </summary>
	/// <remarks>
	/// The value of this property will be <c>null</c> when the remediation operation doesn't call GetPreProcess.
	/// This may be the case when the CopySanitized action is performed in a compatibility mode.
	///</remarks>
	public PreProcessRemediationActionResult PreProcessResult { get; set; }

	public string SourceStorageMetadata { get; set; }

	/// <summary>
	/// The source account is required while the source storage is not, so callers must set it even
	/// when storage metadata is absent.
	/// </summary>
	public required string SourceAccountMetadata { get; set; }

	public string DestinationStorageMetadata { get; set; }

	public string DestinationAccountMetadata { get; set; }

	public string DestinationUserId { get; set; }
}
#pragma warning restore CS0618, CA1805
