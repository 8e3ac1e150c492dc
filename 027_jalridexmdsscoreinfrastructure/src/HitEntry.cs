/*
 * One DLP hit entry, filled by DlpInfoMapper from each REST hit: the Hit, Before and After
 * strings, the certainty as text and as a score, and a HitEntrySeverity.
 */
namespace jalridex.mdss.core.infrastructure;

public sealed class HitEntry
{
    public required string After { get; set; }

    public required string Before { get; set; }

    public required string Hit { get; set; }

    public required string Certainty { get; set; }

    public long CertaintyScore { get; set; }

    public HitEntrySeverity Severity { get; set; }
}
