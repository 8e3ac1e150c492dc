/*
 * Move destination settings for OneDrive carrying a user id and drive id.
 */
namespace jalridex.mdcs.models
{
	public sealed class OneDriveMoveDestinationConfig : MoveDestinationConfig
	{
		public string UserId { get; init; }
		public string DriveId { get; init; }
	}
}
