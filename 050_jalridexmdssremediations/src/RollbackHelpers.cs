using jalridex.mdcs.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// Provides helper methods for remediation actions.
/// </summary>
public static class RollbackHelpers {
	/// <summary>
	/// Determines if a rollback operation should be performed.
	/// </summary>
	/// <param name="retryCount">The rollback operation retry count.</param>
	/// <returns>Whether or not a rollback operation should be performed.</returns>
	public static bool CanDoRollback(int retryCount) => retryCount == 2;
}
