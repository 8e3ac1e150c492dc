/*
 * Unit tests for three pieces of the scanning service. A bus message whose download information is
 * typed as a base class must come back as the same derived type after a JSON round trip. The pool
 * validator must match pool names regardless of case while letting a pool keep its own name. A
 * scan instance update must change only the fields it carries.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Moq;
using Xunit;

namespace jalridex.mdcs.scanning.service.Tests;

public class ScanningServiceTests
{
    [Fact]
    public void ObjectReadyForScanEvent_KeepsItsDownloadTypeThroughTheBusSerializer()
    {
        var message = new ObjectReadyForScanEvent
        {
            ObjectId = "f1", RetryCount = 0, ScanPoolId = "p1", IsUsingFailOverPool = false, ObjectType = ObjectType.File, TenantId = "t1",
            DownloadObjectInformation = new RestDownloadObjectInformation(new Uri("http://127.0.0.1/file.txt"), 5)
        };

        // Serializing and then deserializing with the same parser mirrors a message crossing the
        // bus, and the null-forgiving operator asserts that Serialize returned text.
        var received = JsonParser<ObjectReadyForScanEvent>.Deserialize(JsonParser<ObjectReadyForScanEvent>.Serialize(message)!);

        // IsType demands the exact derived type rather than just a non-null value, and returns it
        // cast so the endpoint can be read.
        var download = Assert.IsType<RestDownloadObjectInformation>(received.DownloadObjectInformation);
        Assert.Equal("http://127.0.0.1/file.txt", download.DownloadEndpoint.AbsoluteUri);
    }

    [Fact]
    public async Task ScanPoolValidator_RejectsANameAnotherPoolHoldsInAnyCase()
    {
        var repository = new Mock<IScanPoolRepository>();
        repository.Setup(r => r.GetAll(It.IsAny<CancellationToken>()))
            .ReturnsAsync([new ScanPool { Id = "p1", Name = "Pool A", ScanPoolType = ScanInstanceType.MdCore, IsDefault = false }]);
        var handler = new ScanPoolValidatorHandler(repository.Object);

        // Pool p2 reuses p1's name in another case, so it must be rejected as a clash, while p1
        // renaming itself to upper case must succeed because its own stored entry does not count
        // against it.
        var clash = await handler.Handle(new ScanPoolValidatorRequest { ScanPool = new ScanPool { Id = "p2", Name = "pool a", ScanPoolType = ScanInstanceType.MdCore, IsDefault = false } }, default);
        var rename = await handler.Handle(new ScanPoolValidatorRequest { ScanPool = new ScanPool { Id = "p1", Name = "POOL A", ScanPoolType = ScanInstanceType.MdCore, IsDefault = false } }, default);

        Assert.Equal(HandlerResponse.ResultType.Fail_BadRequest, clash.Result);
        Assert.Equal(HandlerResponse.ResultType.Success, rename.Result);
    }

    [Fact]
    public void ScanInstanceUpdate_KeepsStoredValuesForMissingFieldsAndNormalizesTheUrl()
    {
        var stored = new ScanInstance { Id = "i1", ScanPoolId = "p1", Url = "http://old/", ApiKey = "k", Timeout = TimeSpan.FromMinutes(5), ScanInstanceType = ScanInstanceType.MdCore };

        // The update sets only Url, so ApiKey and Timeout must come from the stored instance, and
        // the upper-case scheme and host without a path are expected back lowercased with a
        // trailing slash.
        var updated = ScanInstanceConverter.GetUpdatedScanInstance(stored, new UpdateScanInstanceDto { Url = "HTTP://New:8008" });

        Assert.Equal("http://new:8008/", updated.Url);
        Assert.Equal("k", updated.ApiKey);
        Assert.Equal(TimeSpan.FromMinutes(5), updated.Timeout);
    }
}
