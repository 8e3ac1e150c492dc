/*
 * Move destination settings for Box carrying a user id and parent id.
 */
namespace jalridex.mdcs.models
{
	public sealed class BoxMoveDestinationConfig : MoveDestinationConfig
	{
		public string UserId { get; init; }
		public string ParentId { get; init; }
	}
}
