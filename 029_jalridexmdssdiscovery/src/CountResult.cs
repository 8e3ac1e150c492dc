/*
 * Serializable holder for a single long count.
 */
namespace jalridex.mdss.discovery;

[Serializable]
public sealed class CountResult
{
    public long Count { get; set; }
}
