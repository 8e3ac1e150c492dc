/*
 * Converts a REST DLP result into DlpInfo and rebuilds Hits as an ExpandoObject. Each member is
 * named after an incoming hit category and holds a DlpInfoHit. The hits are first serialized to a
 * JsonElement, and only a JSON object becomes members; any other shape leaves DlpInfo.Hits null
 * while Verdict is still copied. Each category is deserialized separately into DlpInfoHitRest, and
 * a missing entry list becomes empty.
 */
using System.Dynamic;
using System.Text.Json;
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

internal static class DlpInfoMapper
{
    internal static DlpInfo? MapToDlpInfo(DlpInfoRest? dlpInfo)
    {
        if (dlpInfo is null) return null;
        
        ExpandoObject? dlpHit = null;

        if (dlpInfo.Hits is not null)
        {
            // Serializes the hits to a JsonElement so any incoming shape can be inspected.
            var hits = JsonParser<object>.SerializeToElement(dlpInfo.Hits);

            IDictionary<string, object?> hitExpandoData = new ExpandoObject();

            if (hits.ValueKind == JsonValueKind.Object)
            {
                foreach (var hit in hits.EnumerateObject())
                {
                    var dlpInfoHit = JsonSerializer.Deserialize<DlpInfoHitRest>(hit.Value.GetRawText());

                    // Severity is set by a plain enum cast, so a value with no named
                    // HitEntrySeverity member is carried over unchanged.
                    hitExpandoData![hit.Name] = new DlpInfoHit
                    {
                        DisplayName = dlpInfoHit?.DisplayName,
                        Hits = dlpInfoHit?.Hits?.Select(h => new HitEntry
                        {
                            After = h.After,
                            Before = h.Before,
                            Hit = h.Hit,
                            Certainty = h.Certainty,
                            CertaintyScore = h.CertaintyScore,
                            Severity = (HitEntrySeverity)h.Severity
                        }).ToList() ?? []
                    };
                }

                dlpHit = (ExpandoObject?)hitExpandoData;
            }
        }

        return new DlpInfo
        {
            Hits = dlpHit,
            Verdict = dlpInfo.Verdict
        };
    }
}
