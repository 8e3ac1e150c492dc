using System;
using System.IO;

using jalridex.mdcs.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// Provides helper methods for remediation actions.
/// </summary>
public static class SanitizedObjectHelper {
    /// <summary>
    /// Creates a new unique name for the original object.
    /// </summary>
    /// <param name="originalObjectName">The name of the original object.</param>
    /// <returns>Returns the new name for the copied original object</returns>
    public static string CreateName(string originalObjectName) {
		// Replace changes every match of the extension, not only the last one, for example
		// "a.txt.txt".
		string originalObjectExtension = Path.GetExtension(originalObjectName);
		if(!string.IsNullOrEmpty(originalObjectExtension)) {
			return originalObjectName.Replace(
				originalObjectExtension,
				"_original_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss") + originalObjectExtension,
				StringComparison.Ordinal
			);
		}
		// With no extension the stamp is appended, for example "report" becomes
		// "report_original_20240101_120000".
		return originalObjectName + "_original_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
	}

    public static string ReplaceLastOccurrence(string source, string oldValue, string newValue) {
        // Ordinal comparison, so case and culture rules are not applied.
        int place = source.LastIndexOf(oldValue, StringComparison.Ordinal);

		if(place == -1) {
			return source;
		}

		// Only the last match changes, so "a.b.b" with ".b" to ".c" becomes "a.b.c".
		return source.Remove(place, oldValue.Length).Insert(place, newValue);
    }
}
