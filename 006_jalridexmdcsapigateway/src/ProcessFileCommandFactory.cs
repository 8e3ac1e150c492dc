/*
 * Creates the command that processes one file, chosen by storage protocol. The constructor takes
 * seven collaborators and rejects any null one. ProcessFileCommand passes that same set, plus the
 * caller's parameters, to a command class specific to the protocol. Each command therefore gets
 * the license validation query and the license-storage validator factory alongside the storage,
 * scan, file, event bus and storage validator services. Nothing is cached, so every call returns a
 * new command.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class ProcessFileCommandFactory : IProcessFileCommandFactory
{
    private readonly IScanProvider _scanProvider;
    private readonly IStorageProvider _storageProvider;
    private readonly IFileProvider _fileProvider;
    private readonly IEventBusService _eventBus;
    private readonly IStorageValidatorFactory _storageValidatorFactory;
    private readonly IGetLicenseValidationQuery _getLicenseValidationQuery;
    /// <summary>
    /// Passed to each created command so that it can obtain the license validator for its protocol
    /// through LicenseStorageTypeValidationFactory.
    /// </summary>
    private readonly ILicenseStorageTypeValidationFactory _licenseStorageTypeValidationFactory;

    public ProcessFileCommandFactory(
        IScanProvider scanProvider,
        IStorageProvider storageProvider,
        IFileProvider fileProvider,
        IEventBusService eventBus,
        IStorageValidatorFactory storageValidatorFactory,
        IGetLicenseValidationQuery getLicenseValidationQuery,
        ILicenseStorageTypeValidationFactory licenseStorageTypeValidationFactory)
    {
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        _storageValidatorFactory = storageValidatorFactory ?? throw new ArgumentNullException(nameof(storageValidatorFactory));
        _getLicenseValidationQuery = getLicenseValidationQuery ?? throw new ArgumentNullException(nameof(getLicenseValidationQuery));
        _licenseStorageTypeValidationFactory = licenseStorageTypeValidationFactory ?? throw new ArgumentNullException(nameof(licenseStorageTypeValidationFactory));
    }

    /// <summary>
    /// The parameters are typed as the base class and passed on without any check or cast. Matching
    /// them to the protocol is left to the caller and to the command that is created.
    /// </summary>
    public IProcessFileCommand ProcessFileCommand(ProcessFileParametersBase parameters, StorageProtocolType storageProtocolType)
    {
        // Only five protocols have an arm here, while LicenseStorageTypeValidationFactory also
        // maps AlibabaCloudSdk and GoogleCloudSdk. Those two, and any other value, reach the
        // default arm and throw ArgumentOutOfRangeException carrying the value and the message
        // "Unexpected type".
        return storageProtocolType switch
        {
            StorageProtocolType.AwsSdk      => new ProcessAmazonS3FileCommand(_getLicenseValidationQuery, _storageProvider, _scanProvider, _fileProvider, _eventBus, _storageValidatorFactory, parameters, _licenseStorageTypeValidationFactory),
            StorageProtocolType.GraphSdk    => new ProcessOneDriveFileCommand(_getLicenseValidationQuery, _storageProvider, _scanProvider, _fileProvider, _eventBus, _storageValidatorFactory, parameters, _licenseStorageTypeValidationFactory),
            StorageProtocolType.BoxSdk      => new ProcessBoxFileCommand(_getLicenseValidationQuery, _storageProvider, _scanProvider, _fileProvider, _eventBus, _storageValidatorFactory, parameters, _licenseStorageTypeValidationFactory),
            StorageProtocolType.Smb         => new ProcessSmbFileCommand(_getLicenseValidationQuery, _storageProvider, _scanProvider, _fileProvider, _eventBus, _storageValidatorFactory, parameters, _licenseStorageTypeValidationFactory),
            StorageProtocolType.AzureBlobSdk => new ProcessAzureBlobFileCommand(_getLicenseValidationQuery, _storageProvider, _scanProvider, _fileProvider, _eventBus, _storageValidatorFactory, parameters, _licenseStorageTypeValidationFactory),
            _                               => throw new ArgumentOutOfRangeException(nameof(storageProtocolType), storageProtocolType, message: "Unexpected type")
        };
    }
}
