using System.Collections.Generic;
using System.Linq;

using jalridex.mdcs.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// Provides helper methods for post process of remediation actions.
/// </summary>
public static class PostProcessHelper {
	/// <summary>
	/// Determines whether or not a move failure occurred for the specified array of
	/// <see cref="ObjectMessageRemediationAction"/> objects.
	/// </summary>
	/// <param name="objectRemediationActions">An array of 
	/// <see cref="ObjectMessageRemediationAction" /> objects.</param>
	/// <param name="actionType">The action type of the remediation object provided.</param>
	/// <returns>Whether or not an unknown remediation failure occurred for the specified array
	/// of <see cref="ObjectMessageRemediationAction"/> objects.</returns>
	public static bool CanDeleteObject(
		IEnumerable<ObjectMessageRemediationAction> objectRemediationActions,
		ObjectMessageRemediationActionType actionType) {

		var localObjectRemediations = objectRemediationActions.ToList();
		// With this option set, any Applied action of this type is enough unless one is
		// NotApplied; other states such as failures are ignored.
		if(EnvironmentVariable.DeleteOriginalOnMoveRemediationFailure) {
			bool noActionApplied = localObjectRemediations.Any(a => a.ObjectActionType == actionType 
				&& a.ObjectActionState == ObjectMessageRemediationActionState.NotApplied);
			bool atLeastOneActionApplied = localObjectRemediations.Any(a => a.ObjectActionType == actionType 
				&& a.ObjectActionState == ObjectMessageRemediationActionState.Applied);

			return !noActionApplied && atLeastOneActionApplied;
		}
		else {
			// Otherwise every action of this type must be Applied. With no matching action this
			// returns true.
			return !localObjectRemediations.Any(
				a => a.ObjectActionType == actionType && a.ObjectActionState != ObjectMessageRemediationActionState.Applied
			);
		}
	}
}
