/*
 * Exercises the scanning client and its mediator handlers against the scan engine from the
 * collection fixture. It covers scanning clean and signature content end to end, and initiating
 * scans with the engine reachable and unreachable. It also merges engine status with a file's scan
 * details, validates connections, and reads load status, workflow rules and technologies. It
 * writes a result through its JSON converter. Mediator tests build their request with
 * NewScanRequest, while the first test drives ScanFactory directly with an inline request.
 */
using System.Security.Cryptography;
using System.Text;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.downloader;
using Newtonsoft.Json.Linq;
using Xunit;
using Dto = jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning.Tests;

/// <summary>
/// The collection supplies one shared EngineFixture, which gives the engine URL, an unreachable URL
/// and the mediator.
/// </summary>
[Collection(nameof(EngineCollection))]
public sealed class ScanningTests(EngineFixture engine)
{
    // Split so that this source file carries no complete anti-virus test signature.
    private static readonly byte[] Eicar = Encoding.ASCII.GetBytes(@"X5O!P%@AP[4\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");
    /// <summary>
    /// Content expected to come back clean. Its SHA-256 is also the value the result's file info
    /// must report.
    /// </summary>
    private static readonly byte[] Clean = Encoding.UTF8.GetBytes("quarterly report, nothing to see here");

    [Fact]
    public async Task Scan_OfACleanFileIsClean_AndOfTheEicarStringIsInfected()
    {
        // Starts a scan with a 30 second timeout and a 50 ms progress pause, then awaits its
        // result. It asserts the scan did not fail and converts the result to the core shape.
        async Task<CoreScanResultDto> ScanAsync(byte[] content)
        {
            var request = new ScanRequest(engine.Url)
            {
                Content = new MemoryStream(content), ContentLength = content.Length, Filename = "sample.txt", WorkflowRule = "multiscan"
            };
            var scan = new ScanFactory(new RestClientFactory(new HttpClientHandlerFactory()))
                .GetScan(request, new ScanSettings { ScanTimeout = TimeSpan.FromSeconds(30), ScanProgressPauseMs = 50 }, new ProgressHandler());
            // GetScanResult takes the value InitiateScan returns, so the two calls have to run in
            // this order.
            var result = await scan.GetScanResult(await scan.InitiateScan(CancellationToken.None), CancellationToken.None);
            Assert.False(result.IsFailed);
            return result.ToCoreScanResult();
        }

        var clean = await ScanAsync(Clean);
        Assert.False(clean.HasMaliciousContent());
        Assert.False(clean.IsBlocked());
        // The hash is compared as lowercase hex, so the result's Sha256 must be in that format.
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(Clean)), clean.FileInfo!.Sha256);

        var infected = await ScanAsync(Eicar);
        Assert.True(infected.HasMaliciousContent());
        Assert.True(infected.IsBlocked());
        // The infected content must be reported by exactly one anti-virus detection.
        Assert.Equal(1, infected.GetAvMalwareDetectionCount());
    }

    [Fact]
    public async Task InitiateScanCommand_UploadsTheFileWithItsName_AndReturnsTheEnginesDataId()
    {
        // A file name containing a space checks that the display name reaches the engine
        // unchanged.
        var request = NewScanRequest(engine.Url, Eicar, "report 2024.txt");

        var response = await engine.Mediator.Send(new InitiateScanCommandRequest { ScanRequest = request, ScanSettings = new ScanSettings { ScanTimeout = TimeSpan.FromSeconds(30) } });

        Assert.Equal(HandlerResponse.ResultType.Success, response.Result);
        using var client = new HttpClient();
        // Reads the engine's own report for the returned data id, so the assertions check what the
        // engine stored rather than what the handler returned.
        var report = JObject.Parse(await client.GetStringAsync($"{engine.Url}/file/{response.InitScanResult!.DataId}"));
        Assert.Equal("report 2024.txt", (string?)report["file_info"]!["display_name"]);
        Assert.Equal(1, (int)report["scan_results"]!["scan_all_result_i"]!);
    }

    [Fact]
    public async Task InitiateScanCommand_WithTheEngineUnreachable_FailsWithAnInitiateScanError()
    {
        var response = await engine.Mediator.Send(new InitiateScanCommandRequest
        {
            ScanRequest = NewScanRequest(engine.UnreachableUrl, Clean, "a.txt"),
            ScanSettings = new ScanSettings { ScanTimeout = TimeSpan.FromSeconds(10) }
        });

        Assert.Equal(HandlerResponse.ResultType.Failed, response.Result);
        // The handler puts the failure into the response as FailedToInitiateScanException rather
        // than throwing it.
        Assert.IsType<FailedToInitiateScanException>(response.Exception);
    }

    [Fact]
    public async Task GetEngines_MergesTheEnginesStatusWithTheFilesScanDetails()
    {
        // The scan details name the engine only by id. The merged entry must take its name and
        // definition time from the details and its version from the engine.
        var response = await engine.Mediator.Send(new GetEnginesFromScanInstanceQueryRequest
        {
            ScanInstance = new ScanInstanceDto { Id = "i", ScanPoolId = "p", Url = engine.Url, ApiKey = "key" },
            File = new FileDto
            {
                ScanResult = new CoreScanResultDto
                {
                    DataId = "d",
                    ScanResults = new Dto.ScanResults
                    {
                        DataId = "d", ScanAllResultA = "No Threat Detected", StartTime = "",
                        ScanDetails = [new Dto.EngineResult { EngineName = "Named in result", EngId = "stand-in-av", DefTime = "2024-01-01", ThreatFound = "" }]
                    }
                }
            }
        });

        Assert.Equal(HandlerResponse.ResultType.Success, response.Result);
        var only = Assert.Single(response.CoreEngines);
        Assert.Equal(("stand-in-av", "Named in result", "2024-01-01", "1.0.0"), (only.EngineId, only.EngineName, only.DefinitionTime, only.EngineVersion));
    }

    [Fact]
    public async Task ValidateConnection_AcceptsTheEnginesVersionAnswer_AndReportsAnUnreachableOne()
    {
        var reached = await engine.Mediator.Send(new ValidateMdCoreConnectionRequest { MdCoreUrl = engine.Url });
        var unreachable = await engine.Mediator.Send(new ValidateMdCoreConnectionRequest { MdCoreUrl = engine.UnreachableUrl });

        Assert.Equal(HandlerResponse.ResultType.Success, reached.Result);
        // An unreachable engine is reported through this response key, not through an exception.
        Assert.Equal("REST_API_MSG_SCAN_INSTANCE_UNREACHABLE", unreachable.ResponseKey);
    }

    [Fact]
    public async Task LoadStatusAndRules_AreReadFromTheEnginesAnswers()
    {
        var load = await engine.Mediator.Send(new GetLoadStatusMdCoreQueryRequest { Url = engine.Url });
        var nodes = await engine.Mediator.Send(new GetDetailedLoadStatusMdCoreQueryRequest { Url = engine.Url, ApiKey = "key" });
        var rules = await engine.Mediator.Send(new GetWorkflowRulesMdCoreRequest { Url = engine.Url, ApiKey = "key" });

        // The engine is expected to be idle, with nothing queued.
        Assert.Equal(0, load.ScanInstanceHealthStatus!.ScanQueue.NumberInQueue);
        var node = Assert.Single(nodes.ScanInstanceHealthStatus!.Stats);
        Assert.Equal(engine.Url, node.Address);
        // Checks only that the disk figures are consistent and non-zero, since their values depend
        // on the host.
        Assert.True(node.TotalDiskSpace >= node.FreeDiskSpace && node.FreeDiskSpace > 0);
        // The engine must expose exactly one workflow rule, named multiscan.
        Assert.Equal("multiscan", Assert.Single(rules.WorkflowRules!).Name);
    }

    [Fact]
    public async Task Technologies_OfTheRuleAreReadFromItsWorkflow_DeepCdrAndScanningEnabled()
    {
        var response = await engine.Mediator.Send(new GetMdCoreInstanceTechnologiesCommandRequest { ScanInstanceUrl = engine.Url, ScanInstanceApiKey = "key", WorkflowRule = "multiscan" });

        Assert.Equal(HandlerResponse.ResultType.Success, response.Result);
        // The tuple is ordered Deep CDR, Metascan, DLP, sandbox. Only the first two are expected
        // enabled for this rule.
        Assert.Equal((TechnologyStatusDto.Enabled, TechnologyStatusDto.Enabled, TechnologyStatusDto.Disabled, TechnologyStatusDto.Disabled),
            (response.Technologies!.DeepCdr.Status, response.Technologies.Metascan.Status, response.Technologies.Dlp.Status, response.Technologies.SandBox.Status));
    }

    [Fact]
    public void ScanInstanceRequestResult_IsWrittenThroughItsConverter()
    {
        var options = new System.Text.Json.JsonSerializerOptions { Converters = { new ScanInstanceRequestResultConverter() } };

        // Checks only that DataId is written under its own name with its value, not the whole
        // JSON.
        Assert.Contains("\"DataId\":\"d1\"", System.Text.Json.JsonSerializer.Serialize(new ScanInstanceRequestResult { DataId = "d1" }, options));
    }

    /// <summary>
    /// Builds a request for the mediator handlers: a new file id on every call, the single
    /// multiscan rule, and content marked valid with its length taken from the byte array.
    /// </summary>
    private static ScanRequest NewScanRequest(string url, byte[] content, string fileName) => new()
    {
        ScanUrl = url,
        Filename = fileName,
        FileId = Guid.NewGuid().ToString(),
        IsCloudInstance = false,
        WorkflowRules = ["multiscan"],
        ApiKey = "key",
        UserAgent = "mdss",
        ContentData = new StreamContentData { Content = new MemoryStream(content), Length = content.Length, ObjectContentDataStatus = ObjectContentDataStatus.Valid }
    };
}
