/*
 * Creates commands that add or update a storage's scan schedules. Both commands receive the
 * storage provider and the event bus service, and each call builds a new command.
 */
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway;

internal sealed class ScanScheduleCommandFactory : IScanScheduleCommandFactory
{
    private readonly IStorageProvider _storageProvider;
    private readonly IEventBusService _eventBusService;

    public ScanScheduleCommandFactory(IStorageProvider storageProvider, IEventBusService eventBusService)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    public IAddScanScheduleCommand AddScanScheduleCommand(AddScanScheduleParameters addScanScheduleParameters, string storageId, string userId)
    {
        // Adding a schedule records the requesting user id, which the update command does not
        // take.
        return new AddScanScheduleCommand(addScanScheduleParameters, storageId, userId, _storageProvider, _eventBusService);
    }

    public IUpdateScanScheduleCommand UpdateScanScheduleCommand(UpdateScanScheduleParameters updateScanScheduleParameters, string storageId)
    {
        return new UpdateScanScheduleCommand(updateScanScheduleParameters, storageId, _storageProvider, _eventBusService);
    }
}
