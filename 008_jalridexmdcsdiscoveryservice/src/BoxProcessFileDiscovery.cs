/*
 * Re-discovers one known Box file. The injected details carry the Box file, its user and the id of
 * its existing database record. The file identity is created as non-real-time, then the file is
 * converted under that existing id, its record is replaced rather than added, and the file is
 * logged and published. No crawl takes place.
 */
using MongoDB.Driver;
using jalridex.mdcs.box;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.discovery.service;

internal sealed class BoxProcessFileDiscovery : BoxDiscovery
{
    private readonly BoxFileDiscoveryDetails _boxDetails;

    public BoxProcessFileDiscovery(IEventBusService eventBus,
                                   IFileProvider fileProvider,
                                   IScanProvider scanProvider,
                                   BoxFileDiscoveryDetails boxDetails,
                                   IProcessLogService processLogService,
                                   BoxStorage boxStorage,
                                   IFileIdentityServiceFactory fileIdentityServiceFactory, 
                                   IScanCacheManager scanCacheManager)
        : base(eventBus, 
               fileProvider, 
               scanProvider,
               processLogService,
               boxStorage,
               fileIdentityServiceFactory, 
               scanCacheManager
               )
    { 
        _boxDetails = boxDetails ?? throw new ArgumentNullException(nameof(boxDetails));
    }

    /// <summary>
    /// Returns the existing record id, whereas BoxItemsProcessor generates a new ObjectId for each
    /// file.
    /// </summary>
    protected override string GetFileId()
    {
        return _boxDetails.DbFileId;
    }

    protected override async Task StartDiscoveryProcess(Scan scan, CancellationToken cancellationToken)
    {
        // The identity is created with isFromRealTime false. Identity creation finishes before the
        // file is processed, and its outcome does not stop processing.
        await CreateFileIdentity(_boxDetails.BoxFile, scan.StorageId, false,
            cancellationToken).ConfigureAwait(false);

        await ProcessDiscoveredFile(_boxDetails.BoxFile,
            _boxDetails.User,
            scan,
            cancellationToken).ConfigureAwait(false);
    }

    protected override async Task AddFileToDatabase(File file, CancellationToken cancellationToken)
    {
        // Replace is keyed by DbFileId, so repeating this discovery overwrites the same record
        // instead of adding a new one.
        await FileProvider.Replace(_boxDetails.DbFileId, file, cancellationToken)
            .ConfigureAwait(false);
    }

    private async Task ProcessDiscoveredFile(Box.V2.Models.BoxFile discoveredFile,
        Box.V2.Models.BoxUser user,
        Scan scan,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var fileId = GetFileId();
        var fileEntry = BoxFileToFileConverter.Convert(discoveredFile, fileId, scan, user);
        // These are the same three steps as in BoxItemsProcessor, with AddFileToDatabase resolving
        // to the replacing override above.
        await TaskOptimizer.Schedule(EnvironmentVariable.HasPerformanceIncreaseEnv, new Func<Task>[]
        {
            () => AddFileToDatabase(fileEntry, cancellationToken),
            () => ProcessLogService.LogFileDiscoveredEvent(fileEntry, scan, BoxStorageData, cancellationToken),
            () => PublishFileDiscoveredEvent(fileEntry, BoxStorageData.ScanConfig.CorePoolId, cancellationToken)
        }).ConfigureAwait(false);
        
        LogFileDiscovered(fileEntry);
    }
    
    /// <summary>
    /// Each call builds a new Box identity service from the factory. Unlike the processor's
    /// version, it returns no result.
    /// </summary>
    private async Task CreateFileIdentity(Box.V2.Models.BoxFile boxFile, string storageId, bool isFromRealTime,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await FileIdentityServiceFactory.CreateBoxFileIdentityService()
            .CreateFileIdentity(boxFile, storageId, isFromRealTime, cancellationToken).ConfigureAwait(false);
    }
}
