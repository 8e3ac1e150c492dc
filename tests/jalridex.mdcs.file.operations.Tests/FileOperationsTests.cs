using System.IO.Pipelines;
using System.Text;
using Amazon.S3;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Xunit;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.file.operations.Tests;

public class FileOperationsServiceFactoryTests
{
    /// <summary>
    /// Two storage types map to a service named after another type: S3CompatibleStorageType uses
    /// the Amazon S3 service, and DellIsilonStorageType uses the SMB service.
    /// </summary>
    public static TheoryData<StorageType, Type> Routes => new()
    {
        { new AmazonS3StorageType(), typeof(AmazonS3FileOperationsService) },
        { new S3CompatibleStorageType(), typeof(AmazonS3FileOperationsService) },
        { new OneDriveStorageType(), typeof(OneDriveFileOperationsService) },
        { new BoxStorageType(), typeof(BoxFileOperationsService) },
        { new SmbCompatibleStorageType(), typeof(SmbFileOperationsService) },
        { new DellIsilonStorageType(), typeof(SmbFileOperationsService) },
        { new AzureBlobStorageType(), typeof(AzureBlobFileOperationsService) },
    };

    [Theory]
    [MemberData(nameof(Routes))]
    public void CreateFileOperationsService_PicksTheServiceOfTheStoragesProtocol(StorageType storageType, Type serviceType)
    {
        Assert.IsType(serviceType, Services.Get<IFileOperationsServiceFactory>().CreateFileOperationsService(storageType));
    }

    [Fact]
    public void AProtocolWithoutFileOperations_Throws()
    {
        // Azure Files has neither an operations service nor an information builder, and both
        // factories throw ArgumentOutOfRangeException for it.
        Assert.Throws<ArgumentOutOfRangeException>(() =>
            Services.Get<IFileOperationsServiceFactory>().CreateFileOperationsService(new AzureFilesStorageType()));
        Assert.Throws<ArgumentOutOfRangeException>(() =>
            Services.Get<IFileInformationBuilderFactory>().CreateFileInformationBuilder(new AzureFilesStorageType()));
    }
}

/// <summary>
/// Runs against the moto server that .ci/servers.sh starts on 127.0.0.1:5000 (it takes any key pair).
/// </summary>
public class AmazonS3FileOperationsTests
{
    private readonly IFileOperationsService _service = Services.Get<IFileOperationsServiceFactory>().CreateFileOperationsService(new AmazonS3StorageType());
    private readonly IFileInformationBuilder _builder = Services.Get<IFileInformationBuilderFactory>().CreateFileInformationBuilder(new AmazonS3StorageType());

    private static async Task<AmazonS3Storage> NewStorage()
    {
        // The secret key is stored encrypted, using the pass-phrase that Services' module
        // initializer guarantees is set.
        var credentials = new AmazonS3Credentials
        {
            AccessKeyId = "testing", ServiceUrl = "http://127.0.0.1:5000", RegionEndpoint = "us-east-1",
            SecretAccessKey = new ManagedAesFactory().CreateManagedAes().EncryptUtf8ToBase64("testing")
        };
        // "b" plus a GUID gives each test a new, empty bucket.
        var bucket = $"b{Guid.NewGuid():N}";
        using var s3 = Services.Get<IAmazonClientFactory>().CreateAmazonS3Client(credentials);
        await s3.PutBucketAsync(bucket);
        return new AmazonS3Storage { StorageCredentials = credentials, Source = new AmazonS3Source { BucketName = bucket } };
    }

    /// <summary>
    /// Only Name, Path and an empty AmazonS3FileSource are set; Path is the object key.
    /// </summary>
    private static File NewFile(string path) => new() { Name = Path.GetFileName(path), Path = path, FileSource = new AmazonS3FileSource() };

    /// <summary>
    /// A PipeReader stream over the bytes cannot seek, so the upload has to work without seeking
    /// back or knowing the length.
    /// </summary>
    private static Stream ForwardOnly(string text) => PipeReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(text))).AsStream();

    private async Task<string> Read(Storage storage, File file)
    {
        // await using disposes the download stream once it has been read.
        await using var stream = await _service.GetStream(storage, file);
        return await new StreamReader(stream).ReadToEndAsync();
    }

    /// <summary>
    /// The upload goes to the file's own path in the given storage, so uploading the same file
    /// twice overwrites the object.
    /// </summary>
    private async Task<UploadFileResult> Upload(Storage storage, File file, string text) =>
        await _service.UploadFile(_builder.CreateSameStorageUploadFileInformation(file, storage, ForwardOnly(text)));

    [Fact]
    public async Task UploadFile_FromAForwardOnlyStream_ReplacesTheObjectUnderTheKey()
    {
        var storage = await NewStorage();
        var file = NewFile("dir/a.txt");

        await Upload(storage, file, "first");
        var result = await Upload(storage, file, "second");

        Assert.Equal("second", await Read(storage, file));
        // ParentFolderPath is the key without its last segment, so dir/a.txt gives dir.
        Assert.Equal(("dir/a.txt", "dir"), (result.Path, ((AmazonS3FileSource)result.FileSource).ParentFolderPath));
        Assert.False(string.IsNullOrEmpty(result.Etag));
    }

    [Fact]
    public async Task RenameFile_CopiesToTheNewKeyAndRemovesTheOldOne()
    {
        var storage = await NewStorage();
        var file = NewFile("dir/a.txt");
        await Upload(storage, file, "content");

        // Only the new name is passed, and the old key's folder is kept: dir/a.txt becomes
        // dir/a.txt_temp.
        var result = await _service.RenameFile(storage, file, "a.txt_temp");

        Assert.Equal("dir/a.txt_temp", result.Path);
        Assert.Equal("content", await Read(storage, NewFile("dir/a.txt_temp")));
        // Reading the old key now throws FileDownloadException. Its inner AmazonS3Exception maps
        // to NoSuchKey, and its message says the file does not exist.
        var missing = await Assert.ThrowsAsync<FileDownloadException>(() => Read(storage, file));
        Assert.Equal(AmazonServiceExceptionCode.NoSuchKey, ((AmazonS3Exception)missing.InnerException!).ToErrorCode());
        Assert.Contains("does not exist", missing.Message);
    }

    [Fact]
    public async Task RenameFile_ChangesOnlyTheLastSegmentWhenAFolderHasTheSameName()
    {
        var storage = await NewStorage();
        // The folder and the file are both named a, so only the final segment may change: dir/a/a
        // must become dir/a/b, not dir/b/a.
        var file = NewFile("dir/a/a");
        await Upload(storage, file, "content");

        var result = await _service.RenameFile(storage, file, "b");

        Assert.Equal("dir/a/b", result.Path);
        Assert.Equal("content", await Read(storage, NewFile("dir/a/b")));
    }

    [Fact]
    public async Task DeleteFile_RemovesTheObject()
    {
        var storage = await NewStorage();
        var file = NewFile("a.txt");
        await Upload(storage, file, "content");

        await _service.DeleteFile(storage, file);

        // A deleted key fails to read in the same way as a renamed one.
        await Assert.ThrowsAsync<FileDownloadException>(() => Read(storage, file));
    }
}
