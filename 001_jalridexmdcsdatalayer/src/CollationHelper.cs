using MongoDB.Driver;

namespace jalridex.mdcs.data.layer;

/// <summary>
/// Secondary strength ignores case but still tells accented letters apart.
/// </summary>
internal static class CollationHelper
{
    /// <summary>
    /// Represents the English (U.S.) collation definition with invariant case.
    /// </summary>
    public static Collation EnUsInvariantCase => new Collation("en_US", strength: CollationStrength.Secondary);
}
