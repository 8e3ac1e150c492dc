/*
 * Turns one crawled batch of Box items into stored, announced files. Only files owned by the
 * scanning user or flagged as external are kept. Web links and other users' files are logged
 * unless the performance flag is set. The kept files are then handled in parallel: each gets a
 * file identity, is converted, written to the database, logged and published as a file-discovered
 * event. Real-time batches also check a start date and a cooldown, and remove the identity again
 * when processing throws. A MongoException on one file is logged so that the rest of the batch
 * continues.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Box.V2.Models;
using jalridex.mdcs.box;
using ServiceLogger = jalridex.mdcs.common.ServiceLogger;

namespace jalridex.mdcs.discovery.service;

internal sealed class BoxItemsProcessor : DiscoveredFilesProcessorBase<BoxFile>, IItemsProcessor
{
    private readonly IFileIdentityServiceFactory _fileIdentityServiceFactory;
    private readonly IProcessLogService _processLogService;
    private readonly BoxStorage _boxStorage;

    public BoxItemsProcessor(IEventBusService eventBus,
        IFileIdentityServiceFactory fileIdentityServiceFactory, 
        IFileProvider fileProvider,
        IProcessLogService processLogService,
        BoxStorage boxStorage) : base(fileProvider, eventBus)
    {
        _processLogService = processLogService ?? throw new ArgumentNullException(nameof(processLogService));
        _fileIdentityServiceFactory =
            fileIdentityServiceFactory ?? throw new ArgumentNullException(nameof(fileIdentityServiceFactory)); 
        _boxStorage = boxStorage ?? throw new ArgumentNullException(nameof(boxStorage));
    }

    public async Task ProcessItems(ProcessorInput processorInput, CancellationToken cancellationToken)
    {
        // Throws InvalidCastException if the input is not the Box form.
        var boxProcessorInput = (BoxProcessorInput)processorInput;
        var boxFiles = FilterItemsToProcess(boxProcessorInput);
        await ProcessBoxFiles(boxFiles, boxProcessorInput, cancellationToken).ConfigureAwait(false);
    }

    protected override FileDownloadInformation CreateFileDownloadInformation(FileBase fileBase)
    {
        return new BoxFileDownloadInformation
        {
            BoxCredentials = _boxStorage.StorageCredentials,
            FileId = fileBase.Id,
            UserId = fileBase.FileOwner.UserId,
            ParentId = ((BoxFileSource)fileBase.FileSource).ParentId
        };
    }

    protected override IFileIdentityService<BoxFile> CreateFileIdentityService()
    {
        return _fileIdentityServiceFactory.CreateBoxFileIdentityService();
    }

    private static IEnumerable<BoxFile> FilterItemsToProcess(BoxProcessorInput itemToProcess)
    {
        var entries = itemToProcess.BoxItemList;
        
        if (!EnvironmentVariable.HasPerformanceIncreaseEnv)
        { 
            entries.Where(w => w.IsItemWebLink())
                .ForEach(itemToProcess.LogNotProcessedWebLink);
        
            var nonOwnedImmutableFiles = GetOtherUsersFiles(entries, itemToProcess.BoxUser.Id);
            
            nonOwnedImmutableFiles.ForEach(itemToProcess.LogNotOwnedFile);
        }
        
        // ToList evaluates the deferred Where once, so the later parallel pass does not re-run the
        // filter.
        return GetOwnOrExternalItems(entries, itemToProcess.BoxUser.Id).ToList();
    }
    
    private async Task ProcessBoxFiles(IEnumerable<BoxFile> boxFiles, BoxProcessorInput o, CancellationToken cancellationToken)
    {
        // At most DegreeOfParallelismEnv files run at once. Only MongoException is swallowed per
        // file; any other exception propagates out of the throttled run.
        await boxFiles.WhenAllThrottled(async boxFile =>
        {
            try
            {
                if (o.IsFromRealTime)
                {
                    await ProcessFileFromRealTimeDiscovery(o, boxFile)
                        .ConfigureAwait(false);
                    return;
                }

                await ProcessFileFromRegularDiscovery(o, boxFile)
                    .ConfigureAwait(false);
            } 
            catch (MongoException e)
            {
                ServiceLogger.LogException(LoggerName.Discovery, e);
            }
        }, EnvironmentVariable.DegreeOfParallelismEnv, cancellationToken).ConfigureAwait(false);
    }

    private async Task ProcessFileFromRealTimeDiscovery(BoxProcessorInput o, BoxFile boxFile)
    {
        // A missing ModifiedAt becomes DateTime.MinValue, which compares below any later start
        // date, so such a file goes to the else branch and is logged as not processed.
        if (boxFile.ModifiedAt.GetValueOrDefault().ToUniversalTime() >= _boxStorage.ScanConfig.NewFilesScanConfig.StartDate)
        {
            // CooldownHasPassed is given the current time, the modification time and 10. It
            // returns before any identity is created, so the skipped file is not recorded as
            // processed here.
            if (!DateTimeHelper.CooldownHasPassed(DateTime.UtcNow, boxFile.ModifiedAt.GetValueOrDefault().ToUniversalTime(), 10))
            {
                return;
            }
            //Creating a FileIdentity can fail because this file can be added multiple times in realtime, it will add the file only the first time
            if (!await CreateFileIdentity(boxFile, o.Scan.StorageId, o.IsFromRealTime, o.CancellationToken)
                    .ConfigureAwait(false))
            {
                ((BoxRtpDiscoveryProcessorInput)o).LogAlreadyProcessedFiles(boxFile);
                return;
            }

            try
            {
                await ProcessDiscoveredFile(boxFile, o.BoxUser, o.Scan, o.CancellationToken).ConfigureAwait(false);
            }
            catch
            {
                // The identity is removed again, so a later real-time scan stores and publishes
                // the file instead of taking it as already processed.
                await CreateFileIdentityService().DeleteFileIdentity(boxFile, o.Scan.StorageId, o.IsFromRealTime).ConfigureAwait(false);
                // The rethrow lets a MongoException reach the catch in ProcessBoxFiles, and other
                // exceptions reach the caller, after the identity has been deleted.
                throw;
            }
        }
        else
        {
            ((BoxRtpDiscoveryProcessorInput)o).LogNotProcessedFile(boxFile, _boxStorage.ScanConfig.NewFilesScanConfig.StartDate);
        }
    }

    private async Task ProcessFileFromRegularDiscovery(BoxProcessorInput o, BoxFile boxFile)
    {
        // The boolean result is ignored, so a regular scan converts, stores and publishes the file
        // even when its identity already existed.
        await CreateFileIdentity(boxFile, o.Scan.StorageId, o.IsFromRealTime, o.CancellationToken)
            .ConfigureAwait(false);

        await ProcessDiscoveredFile(boxFile, o.BoxUser, o.Scan, o.CancellationToken).ConfigureAwait(false);
    }
    
    private static bool IsOwnOrExternalFile(BoxFile file, string currentUserId)
    {
        // A null IsExternallyOwned counts as external. For example, a file owned by "u2" with a
        // null flag is kept when the current user is "u1"; with the flag false it is rejected.
        var isExternallyOwned = file.IsExternallyOwned ?? true;
        return string.Equals(file.OwnedBy?.Id, currentUserId) || isExternallyOwned;
    }

    /// <summary>
    /// IsItemFile is evaluated first in the &amp;&amp;, so the BoxFile cast is only applied to file
    /// items.
    /// </summary>
    private static IEnumerable<BoxItem> GetOtherUsersFiles(IEnumerable<BoxItem> entries, string boxUserId)
        => entries.Where(o => o.IsItemFile() && !IsOwnOrExternalFile((BoxFile)o, boxUserId));

    private static IEnumerable<BoxFile> GetOwnOrExternalItems(IEnumerable<BoxItem> entries, string boxUserId)
        => entries.Where(o => o.IsItemFile() && IsOwnOrExternalFile((BoxFile)o, boxUserId)).Cast<BoxFile>();

    private async Task ProcessDiscoveredFile(BoxFile discoveredFile, BoxUser user,
        Scan scan,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A fresh ObjectId is generated for every discovery, so the same Box file processed twice
        // gets two database ids.
        var fileId = ObjectId.GenerateNewId().ToString();
        var fileEntry = BoxFileToFileConverter.Convert(discoveredFile, fileId, scan, user);
        // The three steps go to TaskOptimizer with the performance flag, which decides how they
        // are run. If any of them throws, LogFileDiscovered is not reached.
        await TaskOptimizer.Schedule(EnvironmentVariable.HasPerformanceIncreaseEnv, new Func<Task>[]
        {
            () => AddFileToDatabase(fileEntry, cancellationToken),
            () => _processLogService.LogFileDiscoveredEvent(fileEntry, scan, _boxStorage, cancellationToken),
            () => PublishFileDiscoveredEvent(fileEntry, _boxStorage.ScanConfig.CorePoolId, cancellationToken)
        }).ConfigureAwait(false);
        
        LogFileDiscovered(fileEntry);
    }
}
