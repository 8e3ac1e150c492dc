namespace jalridex.mdss.remediations;

/// <summary>
/// Provides determinatory methods for remediation action types.
/// </summary>
public static class RemediationActionTypeExtension {
	/// <summary>
	/// Determines whether the specified type of remediation action
	/// is a sanitized remediation action.
	/// </summary>
	/// <returns>
	/// Returns <see langword="true" /> if the specified <see cref="RemediationActionType" />
	/// value is a sanitized remediation action.
	/// </returns>
	public static bool IsTypeSanitized(this RemediationActionType type) {
		// Only these four sanitized types match; any new sanitized type must be added here.
		return type switch {
			RemediationActionType.MoveSanitized => true,
			RemediationActionType.CopySanitized => true,
			RemediationActionType.KeepSanitized => true,
			RemediationActionType.DeleteSanitized => true,
			_ => false,
		};
	}

	/// <summary>
	/// CopyDiscovered counts as a copied original as well.
	/// </summary>
	public static bool IsTypeCopiedOriginal(this RemediationActionType type) {
		return type
			is RemediationActionType.CopiedOriginal or RemediationActionType.CopiedOriginalAfterQuarantine
			or RemediationActionType.CopyDiscovered ? true : false;
	}

	public static bool IsTypeKeepOriginal(this RemediationActionType type) {
		return type
			is RemediationActionType.KeptOriginal or RemediationActionType.KeptOriginalAfterQuarantine
			or RemediationActionType.KeepDiscovered ? true : false;
	}

	/// <summary>
	/// Despite its name this returns a bool, true for copied originals, deletes, SanitizationFailed
	/// and ScanFileVersions.
	/// </summary>
	public static bool GetRemediationPostProcessType(this RemediationActionType type) {
		return type.IsTypeCopiedOriginal()
			|| type.IsTypeDelete()
			|| type == RemediationActionType.SanitizationFailed
			|| type == RemediationActionType.ScanFileVersions;
	}

	/// <summary>
	/// Determines whether or not to send a POST request to the GetObjectsPostRemediation API
	/// for the specified type of remediation action.
	/// </summary>
	/// <param name="type">The type of remediation action.</param>
	/// <returns>Whether or not to send a POST request to the
	/// GetObjectsPostRemediation API for the specified type of remediation action.</returns>
	public static bool ShouldSendPostProcess(this RemediationActionType type) {
		// KeepSanitized is the only sanitized type that sends a post-process request.
		return type.IsTypeCopiedOriginal() || type
			is RemediationActionType.MoveAllowed or RemediationActionType.MoveAllowedAfterQuarantine
			or RemediationActionType.MoveBlocked or RemediationActionType.MovedDiscovered
			|| type == RemediationActionType.KeepSanitized;
	}

	/// <summary>
	/// Despite its name this returns a bool, true for copied or moved originals, deletes and
	/// Tagging.
	/// </summary>
	public static bool GetRemediationPreProcessType(this RemediationActionType type) {
		return type.IsTypeCopiedOriginal() || type.IsTypeMovedOriginal() || type.IsTypeDelete() ||
			type == RemediationActionType.Tagging;
	}

	/// <summary>
	/// MoveAllowedAfterQuarantine is in this list, as ShouldSendPostProcess treats it like
	/// a move.
	/// </summary>
	private static bool IsTypeMovedOriginal(this RemediationActionType type) {
		return type switch {
			RemediationActionType.MoveAllowed or RemediationActionType.MoveBlocked
				or RemediationActionType.MovedDiscovered
				or RemediationActionType.MoveAllowedAfterQuarantine => true,
			_ => false
		};
	}

	public static bool IsTypeMovedOrCopiedOriginal(this RemediationActionType type)
		=> type.IsTypeMovedOriginal() || type.IsTypeCopiedOriginal();

	/// <summary>
	/// Covers the original and the sanitized delete.
	/// </summary>
	public static bool IsTypeDelete(this RemediationActionType type) {
		return type == RemediationActionType.DeleteOriginal ||
			type == RemediationActionType.DeleteSanitized
			? true : false;
	}
}
