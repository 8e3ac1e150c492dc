/*
 * Commands to start and stop a scan. Starting loads the storage, checks the licence, stores a new
 * Scan record and publishes a StartDiscoveryEvent carrying the scan's id. Stopping only publishes
 * two stop events for a scan id. Expected failures come back as DTOs derived from RestResponse;
 * anything thrown by the providers or the event bus propagates to the caller.
 */
using MongoDB.Bson;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IStartScanCommand : ICommand<StartScanDto>
    {
    }

    public interface IStopScanCommand : ICommandWithParams<RestResponse, string>
    {
    }

    /// <summary>
    /// Checks the licence for the storage, records an instant scan and asks discovery to start it.
    /// </summary>
    internal sealed class StartScanCommand : IStartScanCommand
    {
        private readonly IScanProvider _scanProvider;
        private readonly IStorageProvider _storageProvider;
        private readonly IEventBusService _eventBus;
        private readonly AddScanParameters _addScanParameters;
        private readonly string _userId;
        private readonly IGetLicenseValidationQuery _getLicenseValidationQuery;
        private readonly ILicenseStorageTypeValidationFactory _licenseStorageTypeValidationFactory;

        public StartScanCommand(IScanProvider scanProvider, IStorageProvider storageProvider, IEventBusService eventBus,
            AddScanParameters addScanParameters, string userId, IGetLicenseValidationQuery getLicenseValidationQuery,
            ILicenseStorageTypeValidationFactory licenseStorageTypeValidationFactory)
        {
            _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            _addScanParameters = addScanParameters ?? throw new ArgumentNullException(nameof(addScanParameters));
            // The user id is stored without a null check; a null here becomes the new scan's
            // UserId.
            _userId = userId;
            _getLicenseValidationQuery = getLicenseValidationQuery ?? throw new ArgumentNullException(nameof(getLicenseValidationQuery));
            _licenseStorageTypeValidationFactory = licenseStorageTypeValidationFactory ?? throw new ArgumentNullException(nameof(licenseStorageTypeValidationFactory));
        }

        /// <summary>
        /// The storage is loaded before the licence because the licence fallback needs the
        /// storage's protocol type. Every failure returns early, before anything is written.
        /// </summary>
        public async Task<StartScanDto> Execute(CancellationToken cancellationToken = default)
        {
            var storage = await _storageProvider.GetById(_addScanParameters.StorageId, cancellationToken).ConfigureAwait(false);
            if (storage == null)
            {
                return Error("REST_API_MSG_START_SCAN_FAILED_STORAGE_NOT_FOUND", "Unable to start the scan. The storage could not be found");
            }

            var license = await _getLicenseValidationQuery.Execute(cancellationToken).ConfigureAwait(false);
            // Valid continues, and NotFound and Expired get fixed keys. Any other result passes on
            // the licence's own key and message.
            switch (license.ValidationResult)
            {
                case LicenseValidationDto.ValidationResultType.Valid:
                    break;
                case LicenseValidationDto.ValidationResultType.UserLimitExceeded:
                case LicenseValidationDto.ValidationResultType.ErrorWhileFetchingUsersCount:
                    // A user-limit or user-count error is tolerated only when the validator built
                    // for this storage's protocol type accepts the licence; otherwise the start is
                    // refused.
                    if (_licenseStorageTypeValidationFactory.CreateLicenseStorageTypeValidator(license, storage.StorageType.ProtocolType).IsValid())
                    {
                        break;
                    }

                    return Error(UiLocalizationKey.UserLimitExceeded, "User limit exceeded for storage");
                case LicenseValidationDto.ValidationResultType.NotFound:
                    return Error(UiLocalizationKey.LicenseProductNotActivated, "The product is not activated. Please add a license");
                case LicenseValidationDto.ValidationResultType.Expired:
                    return Error(UiLocalizationKey.LicenseExpired, "The product is not activated. The license has expired");
                default:
                    return Error(license.ResponseKey, license.ResponseMessage);
            }

            // The id is generated here, so the same value goes into the stored record, the event
            // and the returned ScanId.
            var scan = new Scan
            {
                Id = ObjectId.GenerateNewId().ToString(),
                Name = _addScanParameters.Name,
                StorageId = storage.Id,
                UserId = _userId,
                ScanType = ScanType.Instant,
                DiscoveryState = DiscoveryState.NotStarted,
                ScanningState = ScanningState.NotStarted,
                StartTime = DateTime.UtcNow
            };
            await _scanProvider.Add(scan, cancellationToken).ConfigureAwait(false);
            // The event is published only after Add completes, so its ScanId refers to a scan that
            // is already stored.
            await _eventBus.Publish(new eventbus.StartDiscoveryEvent { ScanId = scan.Id }, cancellationToken).ConfigureAwait(false);

            return new StartScanDto
            {
                Result = StartScanDto.ResultType.Success,
                ResponseKey = RestResponse.Success.ResponseKey,
                ResponseMessage = RestResponse.Success.ResponseMessage,
                ScanId = scan.Id
            };
        }

        /// <summary>
        /// Every failure shares ResultType.Error; callers tell the failures apart by ResponseKey.
        /// </summary>
        private static StartScanDto Error(string key, string message) =>
            new() { Result = StartScanDto.ResultType.Error, ResponseKey = key, ResponseMessage = message };
    }

    /// <summary>
    /// Tells discovery and scanning to stop the scan.
    /// </summary>
    internal sealed class StopScanCommand : IStopScanCommand
    {
        private readonly IEventBusService _eventBus;

        public StopScanCommand(IEventBusService eventBus) =>
            _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

        /// <summary>
        /// The scan id is passed on unchecked. Success is returned whenever both publishes
        /// complete, whether or not such a scan exists. The discovery stop event is sent before the
        /// scan stop event.
        /// </summary>
        public async Task<RestResponse> Execute(string scanId, CancellationToken cancellationToken = default)
        {
            await _eventBus.Publish(new eventbus.DiscoveryStoppedEvent { ScanId = scanId }, cancellationToken).ConfigureAwait(false);
            await _eventBus.Publish(new eventbus.ScanStoppedEvent { ScanId = scanId }, cancellationToken).ConfigureAwait(false);
            return RestResponse.Success;
        }
    }
}
