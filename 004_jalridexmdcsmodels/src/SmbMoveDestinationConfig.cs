/*
 * SMB move destination settings that add nothing to the base settings.
 */
namespace jalridex.mdcs.models
{
    public sealed class SmbMoveDestinationConfig : MoveDestinationConfig { }
}
