/*
 * Handles one batch of discovered SMB files at a time, sending each file down one of two paths
 * with a cap on parallel work. The real-time path first registers a file identity, then stores and
 * publishes the file only when the identity is new and the file is recent enough. The regular path
 * registers the identity and always stores and publishes. Storing means building a File record
 * with a new ObjectId, saving it, writing a process log and publishing a discovery event through
 * the base class.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.smb.client;
using MongoDB.Bson;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.file.operations;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using MongoDB.Driver;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.discovery.service;

internal sealed class SmbFilesProcessor : DiscoveredFilesProcessorBase<SmbFile>, IItemsProcessor
{
    private readonly IProcessLogService _processLogService;
    private readonly SmbStorage _smbStorage;
    private readonly IFileIdentityServiceFactory _fileIdentityServiceFactory;

    public SmbFilesProcessor(IEventBusService eventBus, IFileIdentityServiceFactory fileIdentityServiceFactory, IFileProvider fileProvider,
        IProcessLogService processLogService, SmbStorage smbStorage) : base(fileProvider, eventBus)
    {
        _processLogService = processLogService ?? throw new ArgumentNullException(nameof(processLogService));
        _smbStorage = smbStorage ?? throw new ArgumentNullException(nameof(smbStorage));
        _fileIdentityServiceFactory = fileIdentityServiceFactory ?? throw new ArgumentNullException(nameof(fileIdentityServiceFactory));
    }

    /// <summary>
    /// The input is cast to SmbProcessorInput, so any other ProcessorInput throws
    /// InvalidCastException before any file is handled.
    /// </summary>
    public async Task ProcessItems(ProcessorInput o, CancellationToken cancellationToken)
    {
        var smbProcessorInput = (SmbProcessorInput)o;

        // Files run concurrently, at most DegreeOfParallelismEnv at once. The outer token governs
        // the throttling, while each file's work uses the token carried in the input.
        await smbProcessorInput.SmbFilesList.WhenAllThrottled(async smbFile =>
        {
            try
            {
                // Real-time inputs take the identity-checked path unless they are tagged
                // ProcessAllFilesDroppedOnShare, which uses the regular path. The cast to
                // SmbRtpDiscoveryProcessorInput is reached only when IsFromRealTime is true, and
                // among the shown inputs that holds only for that type.
                if (o.IsFromRealTime && ((SmbRtpDiscoveryProcessorInput)o).SmbRtpProcessingHandlingStrategy != SmbRtpProcessingHandlingStrategy.ProcessAllFilesDroppedOnShare)
                {
                    await ProcessFileFromRealTimeDiscovery(smbProcessorInput, smbFile).ConfigureAwait(false);
                    return;
                }

                await ProcessFileFromRegularDiscovery(smbProcessorInput, smbFile).ConfigureAwait(false);
            }
            catch (MongoException e)
            {
                // A Mongo failure is logged and ends only that file's work, so the rest of the
                // batch goes on; any other exception escapes the per-file delegate.
                ServiceLogger.LogException(LoggerName.Default, e);
            }
        }, EnvironmentVariable.DegreeOfParallelismEnv, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The download details pair the processor's own storage with the record's path.
    /// </summary>
    protected override FileDownloadInformation CreateFileDownloadInformation(FileBase file)
    {
        return new SmbFileDownloadInformation
        {
            SmbStorage = _smbStorage,
            FilePath = file.Path
        };
    }

    protected override IFileIdentityService<SmbFile> CreateFileIdentityService()
    {
        return _fileIdentityServiceFactory.CreateSmbFileIdentityService();
    }

    /// <summary>
    /// Order matters: identity creation decides whether the file is new. Files already known, or
    /// older than the start date, are logged at most and never published. A file whose storing or
    /// publishing fails loses its identity again.
    /// </summary>
    private async Task ProcessFileFromRealTimeDiscovery(SmbProcessorInput o, SmbFile smbFile)
    {
        // Identity creation comes first, and a false result means the file was already registered.
        // The cast below relies on ProcessItems sending only real-time inputs here.
        var createdFileIdentity = await CreateFileIdentity(smbFile, o.Scan.StorageId, o.IsFromRealTime, o.CancellationToken).ConfigureAwait(false);
        var smbProcessorInput = (SmbRtpDiscoveryProcessorInput)o;
        // Known files older than the start date are skipped with no log; only known, recent files
        // are logged as already processed.
        if (!createdFileIdentity)
        {
            if (!IsFileAddedBeforeRtpStarted(smbFile))
            {
                smbProcessorInput.LogAlreadyProcessedFile(smbFile);
            }

            return;
        }

        // A new identity stays registered even when the file is skipped as too old, so a later
        // scan treats the file as already known.
        if (IsFileAddedBeforeRtpStarted(smbFile))
        {
            smbProcessorInput.LogFileAddedBeforeRtpStarted(smbFile, _smbStorage.ScanConfig.NewFilesScanConfig.StartDate);
            return;
        }

        try
        {
            await ProcessDiscoveredFile(smbFile, o.Scan, o.CancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // The identity is removed again, so a later real-time scan stores and publishes the
            // file instead of taking it as already processed.
            await CreateFileIdentityService().DeleteFileIdentity(smbFile, o.Scan.StorageId, o.IsFromRealTime).ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// The identity result is ignored, so every file here is stored and published whether or not it
    /// was seen before.
    /// </summary>
    private async Task ProcessFileFromRegularDiscovery(SmbProcessorInput o, SmbFile smbFile)
    {
        await CreateFileIdentity(smbFile, o.Scan.StorageId, o.IsFromRealTime, o.CancellationToken).ConfigureAwait(false);
        await ProcessDiscoveredFile(smbFile, o.Scan, o.CancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// A file counts as old only when both its last-modified and its last-access times fall before
    /// the configured start date. For example, with a start of 10:00, a file modified at 09:00 but
    /// accessed at 11:00 still gets processed.
    /// </summary>
    private bool IsFileAddedBeforeRtpStarted(SmbFile smbFile)
    {
        return smbFile.LastModifiedDate < _smbStorage.ScanConfig.NewFilesScanConfig.StartDate &&
               smbFile.LastAccessTime < _smbStorage.ScanConfig.NewFilesScanConfig.StartDate;
    }

    private async Task ProcessDiscoveredFile(SmbFile discoveredFile, Scan scan, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Each stored record gets a newly generated ObjectId string. In SmbDiscovery, by contrast,
        // the id comes from the overridable GetFileId.
        var fileId = ObjectId.GenerateNewId().ToString();
        var fileEntry = CreateFileEntry(discoveredFile, fileId, scan);

        // Saving comes before logging and publishing, so a failed save publishes no event.
        await AddFileToDatabase(fileEntry, cancellationToken).ConfigureAwait(false);
        await _processLogService.LogFileDiscoveredEvent(fileEntry, scan, _smbStorage, cancellationToken).ConfigureAwait(false);
        LogFileDiscovered(fileEntry);

        await PublishFileDiscoveredEvent(fileEntry, _smbStorage.ScanConfig.CorePoolId, cancellationToken).ConfigureAwait(false);
    }

    private static File CreateFileEntry(SmbFile item, string fileId, Scan scan)
    {
        return new File
        {
            Id = fileId,
            ScanId = scan.Id,
            FileOwner = FileOwner.SmbFileOwner(),
            Progress = new Progress(),
            Name = item.Name,
            Path = item.Path,
            Hash = item.Hash,
            Size = item.Size,
            ProcessingState = ProcessingState.InProgress,
            Created = item.CreatedDate,
            LastModified = item.LastModifiedDate,
            DiscoveryStarted = DateTime.UtcNow,
            FileProcessingDetails = FileProcessingDetails.Default,
            FileSource = new SmbFileSource()
        };
    }
}
