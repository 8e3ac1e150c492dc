/*
 * Move outcome; Exception carries the failing step's exception when the result is Failed.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using System;

#endregion

	#region Classes

	internal sealed class MoveObjectCommandResponse
	{
		#region Properties

		public RemediationResult RemediationResult { get; init; }

		public Exception? Exception { get; init; }

		#endregion Properties
	}

	#endregion Classes
}
