/*
 * Deletes scan schedules from a storage. It validates the id list, then notes which requested ids
 * are among the storage's current schedules, asks the storage provider to delete the requested
 * ids, and publishes an event with the noted ids. If validation fails, the response comes from the
 * injected validation result service, and storage and event bus are never touched. Otherwise
 * Result is always Success, and AreAllDeleted carries whatever the storage provider reported.
 */
using FluentValidation;
using MediatR;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.api.gateway;

internal class DeleteScanSchedulesCommandHandler : IRequestHandler<DeleteScanSchedulesCommandRequest, DeleteScanSchedulesCommandResponse>
{
    private readonly IStorageProvider _storageProvider;
    private readonly IEventBusService _eventBusService;
    private readonly IValidator<DeleteScanSchedulesCommandRequest> _validator;
    private readonly IValidationResultService<DeleteScanSchedulesCommandResponse> _validationResultService;

    public DeleteScanSchedulesCommandHandler(IStorageProvider storageProvider, IEventBusService eventBusService, IValidator<DeleteScanSchedulesCommandRequest> validator, IValidationResultService<DeleteScanSchedulesCommandResponse> validationResultService)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _validator = validator ?? throw new ArgumentNullException(nameof(validator));
        _validationResultService = validationResultService ?? throw new ArgumentNullException(nameof(validationResultService));
    }

    public async Task<DeleteScanSchedulesCommandResponse> Handle(DeleteScanSchedulesCommandRequest request, CancellationToken cancellationToken)
    {
        // Cancellation is checked only here; later calls rely on passing the token through.
        cancellationToken.ThrowIfCancellationRequested();

        var validationResult = await _validator.ValidateAsync(request, cancellationToken).ConfigureAwait(false);
        if (!validationResult.IsValid)
        {
            // The result service examines only the first validation error.
            return _validationResultService.GetResult(validationResult);
        }

        // Only the requested ids that are schedules of this storage are removed from it.
        var storage = await _storageProvider.GetById(request.StorageId, cancellationToken).ConfigureAwait(false);
        // The storage is read before the delete, so this shows the schedules as they were. A
        // missing storage, scan config or schedule list makes every match false and the array
        // empty. For example, request ids a, b, c against stored schedules a, c gives [a, c].
        var deletedIds = request.ScanScheduleIds.Where(id => storage?.ScanConfig?.ScanSchedules?.Any(s => s.Id == id) == true).ToArray();
        // The whole requested list, not the filtered array, goes to the provider, and its boolean
        // becomes AreAllDeleted.
        var areAllDeleted = await _storageProvider.DeleteScanSchedules(request.StorageId, request.ScanScheduleIds, cancellationToken).ConfigureAwait(false);
        // Publishes only the ids removed from the storage, after the storage update completes, so
        // the scheduler keeps the schedules whose records remain.
        await _eventBusService.Publish(new RemoveScansFromSchedulerEvent { ScanScheduleIds = deletedIds }, cancellationToken).ConfigureAwait(false);

        // Success is returned even when the provider reports that not all schedules were deleted.
        return new DeleteScanSchedulesCommandResponse() { Result = DeleteScanSchedulesCommandResponse.ResultType.Success, AreAllDeleted = areAllDeleted };
    }
}
