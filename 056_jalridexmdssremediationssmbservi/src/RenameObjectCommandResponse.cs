/*
 * Rename outcome; RenameObjectResult is set only on success and Exception only on failure.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using System;

#endregion

	#region Classes

	internal sealed class RenameObjectCommandResponse
	{
		#region Properties

		public RenameObjectResult? RenameObjectResult { get; init; }

		public Exception? Exception { get; init; }

		public RemediationResult RemediationResult { get; init; }

		#endregion Properties
	}

	#endregion Classes
}
