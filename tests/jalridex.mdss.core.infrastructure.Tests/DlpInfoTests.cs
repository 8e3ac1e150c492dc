/*
 * Checks how DlpInfo handles JSON. Stored hits round-trip through System.Text.Json as an
 * ExpandoObject of DlpInfoHit values, and empty hits serialise as null. Hit counting depends on
 * the verdict, and engine REST payloads are mapped category by category.
 */
using System.Dynamic;
using System.Text.Json;
using jalridex.mdss.core.infrastructure;
using Xunit;

namespace jalridex.mdss.core.infrastructure.Tests;

public class DlpInfoTests
{
    private const string StoredDlpInfo =
        """{"Hits":{"ccn":{"DisplayName":"CCN","Hits":[{"After":"a","Before":"b","Hit":"4111","Certainty":"High","CertaintyScore":90,"Severity":0}]},"ssn":{"DisplayName":"SSN","Hits":[]}},"Verdict":1}""";

    [Fact]
    public void StoredHits_RoundTripAsDlpInfoHits()
    {
        var dlpInfo = JsonSerializer.Deserialize<DlpInfo>(StoredDlpInfo)!;

        var hits = Assert.IsType<ExpandoObject>(dlpInfo.Hits);
        var ccn = Assert.IsType<DlpInfoHit>(((IDictionary<string, object?>)hits)["ccn"]);
        Assert.Equal("4111", ccn.Hits!.Single().Hit);
        // Serialising back must reproduce the stored text exactly, property order included.
        Assert.Equal(StoredDlpInfo, JsonSerializer.Serialize(dlpInfo));
    }

    [Fact]
    public void EmptyHits_AreWrittenAsNull()
    {
        // An empty ExpandoObject is written as null, and the unset Verdict is null too.
        Assert.Equal("""{"Hits":null,"Verdict":null}""", JsonSerializer.Serialize(new DlpInfo { Hits = new ExpandoObject() }));
    }

    [Theory]
    [InlineData(1, 2)]
    [InlineData(0, 0)]
    public void DlpHits_AreCountedOnlyForSensitiveVerdicts(long verdict, long expected)
    {
        var dlpInfo = JsonSerializer.Deserialize<DlpInfo>(StoredDlpInfo)!;
        // Only the verdict is overwritten, so both cases count the same stored hits: verdict 1 is
        // expected to give 2 and verdict 0 to give none.
        dlpInfo.Verdict = verdict;

        Assert.Equal(expected, new CoreScanResultDto { DataId = "d", DlpInfo = dlpInfo }.GetTotalDlpHitsCount());
    }

    [Fact]
    public void EngineHits_AreMappedPerCategory()
    {
        // The engine format uses snake_case names and gives severity as a string, which the mapper
        // must turn into HitEntrySeverity.
        var rest = JsonSerializer.Deserialize<DlpInfoRest>(
            """{"hits":{"ccn":{"display_name":"CCN","hits":[{"after":"a","before":"b","hit":"4111","certainty":"High","certainty_score":90,"severity":"Suspicious"}]}},"verdict":1}""");

        var hits = (IDictionary<string, object?>)DlpInfoMapper.MapToDlpInfo(rest)!.Hits!;

        var ccn = Assert.IsType<DlpInfoHit>(hits["ccn"]);
        Assert.Equal("CCN", ccn.DisplayName);
        Assert.Equal(HitEntrySeverity.Suspicious, ccn.Hits!.Single().Severity);
    }
}
