/*
 * Shared steps for processors of discovered items of type T. The file provider and event bus are
 * checked for null at construction. Subclasses supply the download information placed in each
 * published event and the identity service used to record that an item was seen. Adding uses
 * AddFile, so every call inserts a new record.
 */
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.discovery.service;

internal abstract class DiscoveredFilesProcessorBase<T>
{
    private readonly IFileProvider _fileProvider;
    private readonly IEventBusService _eventBus;
    
    protected abstract FileDownloadInformation CreateFileDownloadInformation(FileBase file);
    
    protected abstract IFileIdentityService<T> CreateFileIdentityService();

    protected DiscoveredFilesProcessorBase(IFileProvider fileProvider, IEventBusService eventBus)
    {
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    }

    protected async Task AddFileToDatabase(File file, CancellationToken cancellationToken)
    {
        await _fileProvider.AddFile(file, cancellationToken)
            .ConfigureAwait(false);
    }

    protected async Task PublishFileDiscoveredEvent(FileBase file, string corePoolId, CancellationToken cancellationToken = default)
    {
        await _eventBus.PublishFileDiscoveredEvent(new FileDiscoveredEvent
        {
            FileId = file.Id,
            FileDownloadInformation = CreateFileDownloadInformation(file),
            RetryCount = default,
            CorePoolId = corePoolId,
        }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Passes on the identity service's boolean. BoxItemsProcessor treats false as "already
    /// recorded" on the real-time path and ignores it on the regular path.
    /// </summary>
    protected async Task<bool> CreateFileIdentity(T item, string storageId, bool isFromRealTime,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A new identity service is created for every call.
        return await CreateFileIdentityService().CreateFileIdentity(item, storageId, isFromRealTime, cancellationToken).ConfigureAwait(false);
    }

    protected static void LogFileDiscovered(FileBase fileBase)
    {
        ServiceLogger.Log(LoggerName.Discovery, $"File {fileBase.GetLogInfo()} discovered");
    }
}
