/*
 * Chooses the items processor for a storage by its protocol type and gives it the shared event
 * bus, file identity, file provider and process log services. Only SMB and Box storages get a
 * processor.
 */
using System;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.smb.client;
using jalridex.mdcs.box;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;
using jalridex.mdcs.microsoft;

namespace jalridex.mdcs.discovery.service
{
    /// <summary>
    /// The Box discovery factory creates a new instance of this class for each regular and
    /// new-files discovery it builds.
    /// </summary>
    internal sealed class StorageItemsProcessorFactory : IItemsProcessorFactory
    {
        private readonly IEventBusService _eventBusService;
        private readonly IFileIdentityServiceFactory _fileIdentityServiceFactory;
        private readonly IFileProvider _fileProvider;
        private readonly IProcessLogService _processLogService;

        public StorageItemsProcessorFactory(IEventBusService eventBusService, IFileProvider fileProvider,
            IFileIdentityServiceFactory fileIdentityServiceFactory, IProcessLogService processLogService)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
            _fileIdentityServiceFactory = fileIdentityServiceFactory ??
                                          throw new ArgumentNullException(nameof(fileIdentityServiceFactory));
            _processLogService = processLogService ?? throw new ArgumentNullException(nameof(processLogService));
        }

        public IItemsProcessor Create(Storage storage)
        {
            // The storage is cast to the concrete type for its protocol. A storage whose protocol
            // says Smb or BoxSdk must therefore be an SmbStorage or BoxStorage, or the cast throws
            // InvalidCastException. Graph, Azure Blob and AWS storages throw
            // NotImplementedException. Any other protocol value throws ArgumentOutOfRangeException
            // with no parameter name.
            return storage.StorageType.ProtocolType switch
            {
                StorageProtocolType.Smb => new SmbFilesProcessor(_eventBusService, _fileIdentityServiceFactory,
                    _fileProvider, _processLogService, (SmbStorage)storage),
                StorageProtocolType.BoxSdk => new BoxItemsProcessor(_eventBusService, _fileIdentityServiceFactory, _fileProvider,
                    _processLogService, (BoxStorage)storage),
                StorageProtocolType.GraphSdk or StorageProtocolType.AzureBlobSdk or StorageProtocolType.AwsSdk =>
                    throw new NotImplementedException(),
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
