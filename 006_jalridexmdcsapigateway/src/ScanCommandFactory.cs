/*
 * Builds scan commands to update configuration, start a scan and stop one. Starting receives the
 * license validation query and the license-storage validator factory along with the scan and
 * storage providers and the event bus, while stopping needs only the event bus.
 */
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway;

internal sealed class ScanCommandFactory : IScanCommandFactory
{
    private readonly IScanProvider _scanProvider;
    private readonly IStorageProvider _storageProvider;
    private readonly IEventBusService _eventBus;
    private readonly IGetLicenseValidationQuery _getLicenseValidationQuery;
    private readonly ILicenseStorageTypeValidationFactory _licenseStorageTypeValidationFactory;

    public ScanCommandFactory(
        IScanProvider scanProvider,
        IStorageProvider storageProvider,
        IEventBusService eventBus,
        IGetLicenseValidationQuery getLicenseValidationQuery,
        ILicenseStorageTypeValidationFactory licenseStorageTypeValidationFactory)
    {
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        _getLicenseValidationQuery = getLicenseValidationQuery ?? throw new ArgumentNullException(nameof(getLicenseValidationQuery));
        _licenseStorageTypeValidationFactory = licenseStorageTypeValidationFactory ?? throw new ArgumentNullException(nameof(licenseStorageTypeValidationFactory));
    }

    public IUpdateScanConfigCommand UpdateScanConfigCommand(UpdateScanConfigParameters editScanConfigParameters, string storageId)
    {
        // Each update gets a new ScanConfigUpdaterFactory holding the scan provider, the storage
        // provider and a stop command from StopScanCommand. Any stop that factory issues therefore
        // goes over this factory's event bus.
        return new UpdateScanConfigCommand(editScanConfigParameters, storageId, _storageProvider, new ScanConfigUpdaterFactory(_scanProvider, StopScanCommand(), _storageProvider));
    }

    public IStartScanCommand StartScanCommand(AddScanParameters addScanParameters, string userId)
    {
        // Starting a scan is the only command here that receives the license collaborators,
        // together with the caller's user id.
        return new StartScanCommand(_scanProvider, _storageProvider, _eventBus, addScanParameters, userId, _getLicenseValidationQuery, _licenseStorageTypeValidationFactory);
    }

    public IStopScanCommand StopScanCommand()
    {
        return new StopScanCommand(_eventBus);
    }
}
