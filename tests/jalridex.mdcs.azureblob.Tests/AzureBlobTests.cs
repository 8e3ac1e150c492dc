/*
 * Integration tests that run the blob and container request objects, the container retriever, the
 * client validator and the blob page-size setting against an Azurite emulator. Each test makes its
 * own fresh container through the Azurite helper, so tests never see each other's blobs and need
 * no cleanup. Request objects are built through AzureBlobRequestsFactory from the shared Azurite
 * client factory. The checks then bypass those objects and use raw SDK clients from the same
 * factory to see what actually landed in storage.
 */
using System.IO.Pipelines;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using jalridex.mdcs.storages;
using Xunit;
using BlobType = jalridex.mdcs.models.BlobType;

namespace jalridex.mdcs.azureblob.Tests;

public class BlobRequestsTests
{
    private readonly AzureBlobClientFactory _azurite = Azurite.Factory;
    /// <summary>
    /// The property builds a new factory and request object on every access, so no state carries
    /// over between calls within a test.
    /// </summary>
    private IBlobRequests Requests => new AzureBlobRequestsFactory(_azurite, new FileApi(), new BlobUploadRequestsFactory()).CreateBlobRequest();

    /// <summary>
    /// Uploads a generated byte pattern of the given length into a new container and returns both,
    /// so callers can compare a later download byte for byte.
    /// </summary>
    private async Task<(string container, byte[] content)> Upload(string blobName, BlobType blobType, int size)
    {
        var container = await Azurite.NewContainer();
        // The (byte) cast wraps, so index 300 becomes 44; the pattern repeats every 256 bytes but
        // still depends on position.
        var content = Enumerable.Range(0, size).Select(i => (byte)i).ToArray();
        await Requests.UploadBlob(new BlobUploadParameters
        {
            AzureBlobCredentials = Azurite.Credentials, ContainerName = container, BlobName = blobName,
            BlobType = blobType, Stream = new MemoryStream(content)
        });
        return (container, content);
    }

    /// <summary>
    /// Copies the whole download into memory; the await using disposes the download stream once the
    /// copy finishes.
    /// </summary>
    private async Task<byte[]> Download(string container, string blobName)
    {
        await using var stream = await Requests.DownloadBlob(new BlobOperationsParameters
        {
            AzureBlobCredentials = Azurite.Credentials, ContainerName = container, BlobName = blobName
        });
        using var copy = new MemoryStream();
        await stream.CopyToAsync(copy);
        return copy.ToArray();
    }

    [Fact]
    public async Task UploadBlob_FromNonSeekableStream_DownloadsTheSameBytes()
    {
        var container = await Azurite.NewContainer();
        var content = "scanned object"u8.ToArray();
        // A pipe reader stream can neither seek nor report a length, so the upload must cope
        // without knowing the size in advance; the writer is completed first so the reader reaches
        // end of data right after the bytes.
        var pipe = new Pipe();
        await pipe.Writer.WriteAsync(content);
        await pipe.Writer.CompleteAsync();

        var properties = await Requests.UploadBlob(new BlobUploadParameters
        {
            AzureBlobCredentials = Azurite.Credentials, ContainerName = container, BlobName = "dir/a.txt",
            BlobType = BlobType.Block, Stream = pipe.Reader.AsStream()
        });

        Assert.Equal(content.Length, properties.ContentLength);
        Assert.Equal(content, await Download(container, "dir/a.txt"));
    }

    [Fact]
    public async Task UploadBlob_PageBlobIsPaddedToWholePages()
    {
        // Page blobs are stored in 512-byte pages, so 700 bytes must grow to two pages (1024
        // bytes), with the first 700 unchanged and the rest padding.
        var (container, content) = await Upload("disk.vhd", BlobType.Page, 700);

        var downloaded = await Download(container, "disk.vhd");

        Assert.Equal(1024, downloaded.Length);
        Assert.Equal(content, downloaded[..700]);
    }

    [Fact]
    public async Task RenameBlob_CopiesToTheNewNameAndDeletesTheSource()
    {
        var (container, content) = await Upload("old.bin", BlobType.Block, 100);

        await Requests.RenameBlob(new BlobRenameParameters
        {
            AzureBlobCredentials = Azurite.Credentials, ContainerName = container, OldFileName = "old.bin", NewFileName = "new.bin"
        });

        Assert.Equal(content, await Download(container, "new.bin"));
        Assert.False(await _azurite.GetBlobClient(Azurite.Credentials, container, "old.bin").ExistsAsync());
    }

    [Fact]
    public async Task RenameBlob_OverwritesAnUnleasedDestination()
    {
        var (container, content) = await Upload("old.bin", BlobType.Block, 100);
        // The destination already exists without a lease, and the rename is expected to replace
        // its contents rather than fail.
        await _azurite.GetBlobClient(Azurite.Credentials, container, "new.bin").UploadAsync(new BinaryData("older"u8.ToArray()));

        await Requests.RenameBlob(new BlobRenameParameters
        {
            AzureBlobCredentials = Azurite.Credentials, ContainerName = container, OldFileName = "old.bin", NewFileName = "new.bin"
        });

        Assert.Equal(content, await Download(container, "new.bin"));
        Assert.False(await _azurite.GetBlobClient(Azurite.Credentials, container, "old.bin").ExistsAsync());
    }

    [Fact]
    public async Task RenameBlob_OntoALeasedDestination_LeavesTheSourceUnleased()
    {
        var (container, _) = await Upload("old.bin", BlobType.Block, 100);
        var destination = _azurite.GetBlobClient(Azurite.Credentials, container, "new.bin");
        await destination.UploadAsync(new BinaryData("taken"u8.ToArray()));
        // A 60-second lease on the destination makes the rename throw; the source must not be left
        // leased after that failure.
        await destination.GetBlobLeaseClient().AcquireAsync(TimeSpan.FromSeconds(60));

        await Assert.ThrowsAnyAsync<Exception>(() => Requests.RenameBlob(new BlobRenameParameters
        {
            AzureBlobCredentials = Azurite.Credentials, ContainerName = container, OldFileName = "old.bin", NewFileName = "new.bin"
        }));

        var source = await _azurite.GetBlobClient(Azurite.Credentials, container, "old.bin").GetPropertiesAsync();
        Assert.Equal(LeaseState.Available, source.Value.LeaseState);
    }

    [Fact]
    public async Task DeleteBlob_RemovesTheBlob()
    {
        // An append blob is used here, and a second delete of the same name must raise
        // FileDeleteException rather than pass silently.
        var (container, _) = await Upload("gone.bin", BlobType.Append, 10);
        var parameters = new BlobOperationsParameters { AzureBlobCredentials = Azurite.Credentials, ContainerName = container, BlobName = "gone.bin" };

        await Requests.DeleteBlob(parameters, CancellationToken.None);

        Assert.False(await _azurite.GetBlobClient(Azurite.Credentials, container, "gone.bin").ExistsAsync());
        await Assert.ThrowsAsync<FileDeleteException>(() => Requests.DeleteBlob(parameters, CancellationToken.None));
    }
}

public class ContainerRequestsTests
{
    private readonly AzureBlobClientFactory _azurite = Azurite.Factory;
    private IContainerRequests Requests => new AzureBlobRequestsFactory(_azurite, new FileApi(), new BlobUploadRequestsFactory()).CreateContainerRequest();

    [Fact]
    public async Task ListBlobsInContainer_FollowsEveryPage()
    {
        var container = await Azurite.NewContainer();
        // The listing must return all five names in this same order, so every result page has to
        // be followed.
        var names = Enumerable.Range(0, 5).Select(i => $"f{i}.txt").ToList();
        foreach (var name in names)
            await _azurite.GetBlobClient(Azurite.Credentials, container, name).UploadAsync(BinaryData.FromString(name));

        var blobs = await Requests.ListBlobsInContainer(Azurite.Credentials, container);

        Assert.Equal(names, blobs.Select(b => b.Name));
    }

    [Fact]
    public async Task ListBlobsInContainer_LeavesOutAppendBlobsWrittenInTheLastMinute()
    {
        var container = await Azurite.NewContainer();
        await _azurite.GetBlobClient(Azurite.Credentials, container, "done.txt").UploadAsync(BinaryData.FromString("x"));
        // A freshly created, empty append blob counts as written within the last minute, so it
        // must be left out while the block blob stays.
        await _azurite.CreateAppendBlobClient(Azurite.Credentials, container, "growing.log").CreateAsync();

        var blobs = await Requests.ListBlobsInContainer(Azurite.Credentials, container);

        Assert.Equal(["done.txt"], blobs.Select(b => b.Name));
    }

    [Fact]
    public async Task ListContainers_KeepsOnlyNamesWithThePrefix()
    {
        // "p" plus the first 11 hex digits of a new lowercase GUID gives a 12-character prefix
        // unique to this run, so containers from other tests never match it.
        var prefix = $"p{Guid.NewGuid():N}"[..12];
        var first = await Azurite.NewContainer(prefix);
        var second = await Azurite.NewContainer(prefix);
        // A third container without the prefix, which the listing must exclude.
        await Azurite.NewContainer();

        var containers = await Requests.ListContainers(Azurite.Credentials, prefix);

        // Both sides are sorted, so listing order is not part of what is checked.
        Assert.Equal(new[] { first, second }.Order(), containers.Select(c => c.Name).Order());
    }
}

public class AzureBlobContainersRetrieverTests
{
    private readonly AzureBlobClientFactory _azurite = Azurite.Factory;

    /// <summary>
    /// The retriever is bound to a storage record named azurite that uses the emulator credentials.
    /// </summary>
    private AzureBlobContainersRetriever Retriever => new(
        new AzureBlobRequestsFactory(_azurite, new FileApi(), new BlobUploadRequestsFactory()),
        new AzureBlobStorage { Name = "azurite", StorageCredentials = Azurite.Credentials });

    [Fact]
    public async Task RetrieveStorageLocations_ReportsALeasedContainerAsUnavailable()
    {
        var prefix = $"l{Guid.NewGuid():N}"[..12];
        var free = await Azurite.NewContainer(prefix);
        var leased = await Azurite.NewContainer(prefix);
        // TimeSpan.FromSeconds(-1) requests an infinite lease, so this container stays leased for
        // the rest of the run.
        await _azurite.GetBlobContainerClient(Azurite.Credentials, leased).GetBlobLeaseClient().AcquireAsync(TimeSpan.FromSeconds(-1));

        // Results are keyed by location Id, which the assertion compares with the container names.
        var locations = (await Retriever.RetrieveStorageLocations(prefix)).ToDictionary(l => l.Id, l => l.IsAvailable);

        Assert.Equal(new Dictionary<string, bool> { [free] = true, [leased] = false }, locations);
    }

    [Fact]
    public async Task RetrieveStorageLocationNameById_ThrowsForAnUnknownContainer()
    {
        var container = await Azurite.NewContainer();

        Assert.Equal(container, await Retriever.RetrieveStorageLocationNameById(container));
        // Appending "x" gives a name with no container, and the lookup must throw rather than
        // return a value.
        await Assert.ThrowsAsync<UnableToRetrieveLocationsFromStorageException>(() => Retriever.RetrieveStorageLocationNameById(container + "x"));
    }
}

public class AzureBlobClientValidatorServiceTests
{
    [Fact]
    public async Task ValidateBlobContainerClient_WritesReadsAndRemovesItsTestBlob()
    {
        var azurite = Azurite.Factory;
        var container = azurite.GetBlobContainerClient(Azurite.Credentials, await Azurite.NewContainer());

        await new AzureBlobClientValidatorService().ValidateBlobContainerClient(container);

        // The container must be empty after validation, so any test blob the validator writes has
        // to be deleted again.
        Assert.Empty(container.GetBlobs());
    }
}

public class BlobsPageSizeTests
{
    /// <summary>
    /// Unset and non-numeric values fall back to 100, 250 is kept as it is, and 8000 is capped at
    /// 5000.
    /// </summary>
    [Theory]
    [InlineData(null, 100)]
    [InlineData("abc", 100)]
    [InlineData("250", 250)]
    [InlineData("8000", 5000)]
    public void GetBlobsPageSizeEnv_DefaultsTo100AndCapsAt5000(string? value, int expected)
    {
        // Environment variables are process-wide, so the old value is restored in finally even
        // when the assertion fails.
        var saved = Environment.GetEnvironmentVariable("AZURE_BLOBS_PAGE_SIZE");
        Environment.SetEnvironmentVariable("AZURE_BLOBS_PAGE_SIZE", value);
        try
        {
            Assert.Equal(expected, EnvironmentVariable.GetBlobsPageSizeEnv());
        }
        finally
        {
            Environment.SetEnvironmentVariable("AZURE_BLOBS_PAGE_SIZE", saved);
        }
    }
}
