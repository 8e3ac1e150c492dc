/*
 * Creates a scan schedule from request parameters, stores it under the given storage, then
 * announces it on the event bus. The constructor rejects null for all five inputs. Execute parses
 * the recurrence type, builds a schedule with a fresh id, fills the one recurrence block matching
 * that type, and writes to storage before publishing. It returns RestResponse.Error for an
 * unparseable type and RestResponse.Success once both awaits finish.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class AddScanScheduleCommand : IAddScanScheduleCommand
{
    private readonly AddScanScheduleParameters _addScanScheduleParameters;
    private readonly IStorageProvider _storageProvider;
    private readonly IEventBusService _eventBusService;
    private readonly string _storageId;
    private readonly string _userId;

    public AddScanScheduleCommand(AddScanScheduleParameters addScanScheduleParameters, string storageId, string userId, IStorageProvider storageProvider, IEventBusService eventBusService)
    {
        _addScanScheduleParameters = addScanScheduleParameters ?? throw new ArgumentNullException(nameof(addScanScheduleParameters));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _storageId = storageId ?? throw new ArgumentNullException(nameof(storageId));
        _userId = userId ?? throw new ArgumentNullException(nameof(userId));
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    public async Task<RestResponse> Execute(CancellationToken cancellationToken = default)
    {
        // Checked once on entry; after this, cancellation reaches only the storage and event-bus
        // calls, through the token.
        cancellationToken.ThrowIfCancellationRequested();

        // Parsing ignores case, so "weekly" and "Weekly" both match, and an unknown name returns
        // Error before anything is stored. Enum.TryParse also accepts numeric strings; an
        // undefined number then reaches the default branch below and throws.
        if (!Enum.TryParse(_addScanScheduleParameters.RecurrencePattern.Type, true, out RecurrencePattern.RecurrencePatternType recurrencePatternType))
        {
            return RestResponse.Error;
        }

        var scanSchedule = new ScanSchedule
        {
            Id = MongoDB.Bson.ObjectId.GenerateNewId().ToString(),
            Name = _addScanScheduleParameters.Name,
            OwnerId = _userId,
            CreatedAt = DateTime.UtcNow,
            RecurrencePattern = new RecurrencePattern { Type = recurrencePatternType }
        };

        // Only the block for the parsed type is copied from the request. The other three are left
        // unset, and a request block for a different type is ignored.
        switch (scanSchedule.RecurrencePattern.Type)
        {
            case RecurrencePattern.RecurrencePatternType.Hourly:
                scanSchedule.RecurrencePattern.HourlyRecurrence = new HourlyRecurrence { EveryNumberOfHours = _addScanScheduleParameters.RecurrencePattern.HourlyRecurrence.EveryNumberOfHours };
                break;
            case RecurrencePattern.RecurrencePatternType.Daily:
                scanSchedule.RecurrencePattern.DailyRecurrence = new DailyRecurrence { EveryNumberOfDays = _addScanScheduleParameters.RecurrencePattern.DailyRecurrence.EveryNumberOfDays };
                break;
            case RecurrencePattern.RecurrencePatternType.Weekly:
                scanSchedule.RecurrencePattern.WeeklyRecurrence = new WeeklyRecurrence { DayOfWeek = _addScanScheduleParameters.RecurrencePattern.WeeklyRecurrence.DayOfWeek };
                break;
            case RecurrencePattern.RecurrencePatternType.Monthly:
                scanSchedule.RecurrencePattern.MonthlyRecurrence = new MonthlyRecurrence { DayOfMonth = _addScanScheduleParameters.RecurrencePattern.MonthlyRecurrence.DayOfMonth, EveryNumberOfMonths = _addScanScheduleParameters.RecurrencePattern.MonthlyRecurrence.EveryNumberOfMonths };
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // The write comes before the publish, so if the write throws, no event is sent. The event
        // carries only the schedule Id.
        await _storageProvider.AddScanSchedule(scanSchedule, _storageId, cancellationToken).ConfigureAwait(false);
        await _eventBusService.Publish(new AddNewScanScheduleEvent {ScanScheduleId = scanSchedule.Id}, cancellationToken).ConfigureAwait(false);

        return RestResponse.Success;
    }
}
