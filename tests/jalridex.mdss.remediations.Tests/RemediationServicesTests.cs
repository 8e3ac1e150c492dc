using System.Net;
using Xunit;

namespace jalridex.mdss.remediations.Tests;

public class RemediationServicesTests
{
    private static readonly StorageMessage Storage = new("s", "s1", "c1", new StorageTypeMessage(ProtocolType.AwsSdk, 0));
    private static readonly AccountMessage Account = new()
    {
        Id = "a", Name = "a", Description = "", Credentials = "", ProtocolType = ProtocolType.AwsSdk,
        AutoDiscovery = false, AutodiscoveryDestinationGroupId = ""
    };

    private sealed class MergingTagger : ObjectTagger
    {
        public List<string> Calls { get; } = [];
        public IEnumerable<TagData> Pushed { get; private set; } = [];

        public override Task<IEnumerable<TagData>> RetrieveObjectTags(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage, CancellationToken cancellationToken)
        {
            Calls.Add("read " + objectPath);
            return Task.FromResult<IEnumerable<TagData>>([new TagData("owner", "me"), new TagData("Result", "old")]);
        }

        protected override IEnumerable<TagData> ModifyObjectTags(IEnumerable<TagData> oldTags, IEnumerable<TagData> newTags) =>
            oldTags.Where(o => newTags.All(n => n.Key != o.Key)).Concat(newTags);

        public override Task<TagResult> PushObjectTags(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage, IEnumerable<TagData> newTags, CancellationToken cancellationToken)
        {
            Calls.Add("push " + objectPath);
            Pushed = newTags.ToList();
            return Task.FromResult(new TagResult { Hash = "h" });
        }
    }

    [Fact]
    public async Task AddScanResultTags_ReadsMergesAndPushesToTheObjectPath()
    {
        var tagger = new MergingTagger();

        var result = await tagger.AddScanResultTagsToObject(new ObjectMessage { Path = "dir/a.txt" }, Storage, Account, [new TagData("Result", "No Threat Detected")]);

        Assert.Equal("h", result.Hash);
        Assert.Equal(["read dir/a.txt", "push dir/a.txt"], tagger.Calls);
        Assert.Equal(["owner=me", "Result=No Threat Detected"], tagger.Pushed.Select(t => $"{t.Key}={t.Value}"));
    }

    [Fact]
    public void CancellingAScan_CancelsEveryRegisteredObjectOfIt()
    {
        var handler = new CancellationEventHandler();
        var first = handler.RegisterCancellationTokenSource(Guid.NewGuid(), "scan1", "o1");
        var second = handler.RegisterCancellationTokenSource(Guid.NewGuid(), "scan1", "o2");
        var other = handler.RegisterCancellationTokenSource(Guid.NewGuid(), "scan2", "o1");

        handler.RemoveAllCtFromCancellationMap("scan1", shouldCancelCts: true);

        Assert.True(first.IsCancellationRequested);
        Assert.True(second.IsCancellationRequested);
        Assert.False(other.IsCancellationRequested);
    }

    [Fact]
    public void CallerCancellation_CancelsTheRegisteredSource()
    {
        using var caller = new CancellationTokenSource();
        var registered = new CancellationEventHandler().RegisterCancellationTokenSource(Guid.NewGuid(), "scan1", "o1", caller.Token);

        caller.Cancel();

        Assert.True(registered.IsCancellationRequested);
    }

    private sealed class Handler(Func<HttpRequestMessage, HttpResponseMessage> respond) : HttpMessageHandler
    {
        public List<HttpRequestMessage> Requests { get; } = [];

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request);
            return Task.FromResult(respond(request));
        }
    }

    private sealed class ClientFactory(HttpMessageHandler handler) : IHttpClientFactory
    {
        public HttpClient CreateClient(string name) => new(handler, disposeHandler: false);
    }

    private static SanitizerData Data(ScanInstanceType type) => new(
        new ObjectMessage { Path = "a.txt" }, new ObjectMessage { Path = "a_sanitized.txt" }, Storage, Account,
        new ScanMessage("scan1", ScanTypeMessage.Instant),
        new ScanInstanceMessage { Url = "http://engine:8008/", ScanInstanceType = type, ApiKey = "key", MdCoreSessionCookie = "session=abc" },
        "data1", Storage, Account);

    [Fact]
    public async Task MdCore_DownloadsTheConvertedFileWithApiKeyAndSession()
    {
        var handler = new Handler(_ => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("clean bytes") });

        using var stream = await new SanitizedObjectRetriever(new ClientFactory(handler)).GetSanitizedCdrObject(Data(ScanInstanceType.MdCore));

        Assert.Equal("clean bytes", await new StreamReader(stream).ReadToEndAsync());
        var request = Assert.Single(handler.Requests);
        Assert.Equal("http://engine:8008/file/converted/data1", request.RequestUri!.ToString());
        Assert.Equal("key", request.Headers.GetValues("apikey").Single());
        Assert.Equal("session=abc", request.Headers.GetValues("Cookie").Single());
    }

    [Fact]
    public async Task MdCloud_FollowsTheReturnedLink_AndFailsOnAnErrorStatus()
    {
        var handler = new Handler(r => r.RequestUri!.Host == "engine"
            ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("{\"SanitizedFilePath\":\"http://files/x\"}") }
            : new HttpResponseMessage(HttpStatusCode.NotFound) { Content = new StringContent("gone") });

        var error = await Assert.ThrowsAsync<DeepCdrPostActionException>(() =>
            new SanitizedObjectRetriever(new ClientFactory(handler)).GetSanitizedCdrObject(Data(ScanInstanceType.MdCloud)));

        Assert.Contains("gone", error.Message);
        Assert.Equal("http://files/x", handler.Requests[1].RequestUri!.ToString());
        Assert.False(handler.Requests[0].Headers.Contains("Cookie"));
    }
}
