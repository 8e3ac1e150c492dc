/*
 * Base move destination settings; every subclass inherits whether folder structure is kept.
 */
namespace jalridex.mdcs.models
{
	public class MoveDestinationConfig
	{
		public bool KeepFolderStructure { get; init; }
	}
}
