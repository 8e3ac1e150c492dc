using jalridex.mdcs.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// Provides methods to extend the functionality of <see cref="ScanMessage" />.
/// </summary>
public static class ScanMessageExtensions {
	/// <summary>
	/// Gets the processing type of this scan message.
	/// </summary>
	/// <returns>The processing type of this scan message.</returns>
	public static ProcessingType GetProcessingType(this ScanMessage scan)
		=> scan.ScanTypeMessage == ScanTypeMessage.RealTime? ProcessingType.RealTime: ProcessingType.OnDemand;

	/// <summary>
	/// Gets an object containing logging information about this <see cref="ScanMessage" />.
	/// </summary>
	/// <returns>
	/// A <see cref="TemplateLog" />
	/// containing logging information about this <see cref="ScanMessage" />.
	/// </returns>
	public static TemplateLog GetLogInfo(this ScanMessage scanMessageBase) {
		// Wrapped in parentheses so it can follow other text in a log line.
		return new TemplateLog(
			"(ID: {scanId}, type: {scanType})",
			scanMessageBase.Id, scanMessageBase.ScanTypeMessage);
	}
}
