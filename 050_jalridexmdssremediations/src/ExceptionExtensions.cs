using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Provides methods to extend the functionality of <see cref="System.Exception"/> objects.
/// </summary>
public static class ExceptionExtensions {
	/// <summary>
	/// Maps this <see cref="System.Exception" /> to a
	/// <see cref="jalridex.mdss.remediations.RemediationError" />.
	/// </summary>
	/// <param name="exception">The exception to be mapped.</param>
	/// <returns>The correspondent remediation error.</returns>
	public static RemediationError ToRemediationError(this Exception exception) => new RemediationError(exception);
}
