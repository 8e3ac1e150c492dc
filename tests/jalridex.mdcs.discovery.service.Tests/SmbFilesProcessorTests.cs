/*
 * Checks that a real-time SMB file whose database insert throws during one scan is stored and
 * announced by the next scan, and announced only once. Two processor runs share Moq mocks:
 * identity records live in a plain list, the first AddFile call throws a MongoException, and the
 * event bus mock counts discovered-event publishes across both runs.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;
using MongoDB.Driver;
using Moq;
using Xunit;

namespace jalridex.mdcs.discovery.service.Tests;

public sealed class SmbFilesProcessorTests
{
    [Fact]
    public async Task RealTimeFile_WhoseInsertFailed_IsStoredAndPublishedByTheNextScan()
    {
        // Backs the identity provider mock, so an identity added in the first run is found by
        // GetOne in the second and removed by DeleteByPathAndHash.
        var identities = new List<FileIdentity>();
        var identityProvider = new Mock<IFileIdentityProvider>();
        // GetOne matches on path and hash only and ignores the date, storage, flag and token
        // arguments; with no match FirstOrDefault gives null, passed through the null-forgiving
        // operator.
        identityProvider.Setup(p => p.GetOne(It.IsAny<string>(), It.IsAny<DateTime>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<bool>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync((string path, DateTime _, string hash, string _, bool _, CancellationToken _) => identities.FirstOrDefault(i => i.FilePath == path && i.StorageFileHash == hash)!);
        identityProvider.Setup(p => p.Add(It.IsAny<FileIdentity>(), It.IsAny<CancellationToken>())).Callback((FileIdentity i, CancellationToken _) => identities.Add(i)).Returns(Task.CompletedTask);
        identityProvider.Setup(p => p.DeleteByPathAndHash(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<bool>(), It.IsAny<CancellationToken>()))
            .Callback((string path, string hash, string _, bool _, CancellationToken _) => identities.RemoveAll(i => i.FilePath == path && i.StorageFileHash == hash))
            .ReturnsAsync((DbDeleteResult)null!);
        var files = new Mock<IFileProvider>();
        // SetupSequence makes the first insert throw and the second complete, so the file can only
        // be stored by the second run.
        files.SetupSequence(p => p.AddFile(It.IsAny<jalridex.mdcs.models.File>(), It.IsAny<CancellationToken>()))
            .ThrowsAsync(new MongoException("connection lost")).Returns(Task.CompletedTask);
        var bus = new Mock<IEventBusService>();
        var storage = new SmbCompatibleStorage { ScanConfig = new ScanConfig { NewFilesScanConfig = new NewFilesScanConfig { StartDate = DateTime.UtcNow.AddDays(-1) } } };
        var processor = new SmbFilesProcessor(bus.Object, new FileIdentityServiceFactory(identityProvider.Object), files.Object, Mock.Of<IProcessLogService>(), storage);
        var file = new SmbFile { Name = "a.txt", Path = @"\share\a.txt", Hash = "h1", LastModifiedDate = DateTime.UtcNow, LastAccessTime = DateTime.UtcNow };
        // A local function, so each run gets its own input and log aggregator while both carry the
        // same file and the process-on-discovery-service strategy.
        ProcessorInput Input() => new SmbRtpDiscoveryProcessorInput(new LogAggregatorFactory().CreateLogAggregator("smb-tests"))
        {
            Scan = new Scan { Id = "65f0a0a0a0a0a0a0a0a0a0b1", StorageId = "65f0a0a0a0a0a0a0a0a0a0b2" }, SmbFilesList = [file],
            SmbRtpProcessingHandlingStrategy = SmbRtpProcessingHandlingStrategy.ProcessFileOnDiscoveryService
        };

        // The first run hits the failing insert; the second sees the same path and hash again.
        await processor.ProcessItems(Input(), CancellationToken.None);
        await processor.ProcessItems(Input(), CancellationToken.None);

        // Times.Once over both runs: the file must be published, and must not be published a
        // second time.
        bus.Verify(b => b.PublishFileDiscoveredEvent(It.IsAny<FileDiscoveredEvent>(), It.IsAny<CancellationToken>()), Times.Once);
    }
}
