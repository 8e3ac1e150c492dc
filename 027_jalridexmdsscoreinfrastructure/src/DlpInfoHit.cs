/*
 * Groups the entries of one DLP hit category under its display name; DlpInfoMapper builds one per
 * category.
 */
namespace jalridex.mdss.core.infrastructure;

public sealed class DlpInfoHit
{
    public string? DisplayName { get; set; }

    public IEnumerable<HitEntry>? Hits { get; set; }
}
