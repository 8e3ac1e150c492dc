/*
 * Replaces one scan schedule of a storage with the name and recurrence from the request, and tells
 * the scheduler about the change. It parses the recurrence type, loads the storage and finds the
 * stored schedule by id. It then builds a new ScanSchedule that keeps the old owner and creation
 * time, and fills in the recurrence section matching the type. Over the event bus, the scheduler
 * is told to remove the schedule; the database copy is then updated and a second event adds it
 * back. Failures before the first publish return RestResponse.Error.
 */
using MongoDB.Bson;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway;

internal sealed class UpdateScanScheduleCommand : IUpdateScanScheduleCommand
{
    private readonly UpdateScanScheduleParameters _updateScanScheduleParameters;
    private readonly IStorageProvider             _storageProvider;
    private readonly IEventBusService             _eventBusService;
    private readonly string                       _storageId;

    public UpdateScanScheduleCommand(UpdateScanScheduleParameters updateScanScheduleParameters,
                                     string                       storageId,
                                     IStorageProvider             storageProvider,
                                     IEventBusService             eventBusService)
    {
        _updateScanScheduleParameters = updateScanScheduleParameters ?? throw new ArgumentNullException(nameof(updateScanScheduleParameters));
        _storageProvider              = storageProvider              ?? throw new ArgumentNullException(nameof(storageProvider));
        _storageId                    = storageId                    ?? throw new ArgumentNullException(nameof(storageId));
        _eventBusService              = eventBusService              ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    public async Task<RestResponse> Execute(CancellationToken cancellationToken = new())
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Parsing ignores case, so "weekly" and "WEEKLY" both give Weekly. A name that fails to
        // parse returns Error before the storage is read.
        if (!Enum.TryParse(_updateScanScheduleParameters.RecurrencePattern.Type, true,
                out RecurrencePattern.RecurrencePatternType scheduleType))
        {
            return RestResponse.Error;
        }

        Storage? storage = await _storageProvider.GetById(_storageId, cancellationToken).ConfigureAwait(false);

        if (storage == null)
        {
            return RestResponse.Error;
        }

        ScanSchedule scheduleToUpdate;
        try
        {
            // First throws InvalidOperationException when no schedule has the requested id, and
            // that becomes Error. The matched schedule supplies only its owner and creation time.
            scheduleToUpdate = storage.ScanConfig.ScanSchedules.First(e => e.Id == _updateScanScheduleParameters.Id);
        }
        catch (InvalidOperationException)
        {
            return RestResponse.Error;
        }

        // The schedule is rebuilt rather than edited, so any stored field not set here is not
        // carried over.
        var scanSchedule = new ScanSchedule
        {
            Id = _updateScanScheduleParameters.Id,
            Name = _updateScanScheduleParameters.Name,
            OwnerId = scheduleToUpdate.OwnerId,
            CreatedAt = scheduleToUpdate.CreatedAt,
            RecurrencePattern = new RecurrencePattern
            {
                Type = scheduleType
            }
        };


        // Only the recurrence section matching the parsed type is copied from the request; the
        // other sections stay unset.
        switch (scanSchedule.RecurrencePattern.Type)
        {
            case RecurrencePattern.RecurrencePatternType.Hourly:
                scanSchedule.RecurrencePattern.HourlyRecurrence = new HourlyRecurrence
                {
                    EveryNumberOfHours = _updateScanScheduleParameters.RecurrencePattern.HourlyRecurrence!.EveryNumberOfHours
                };
                break;


            case RecurrencePattern.RecurrencePatternType.Daily:
                scanSchedule.RecurrencePattern.DailyRecurrence = new DailyRecurrence
                {
                    EveryNumberOfDays = _updateScanScheduleParameters.RecurrencePattern.DailyRecurrence!.EveryNumberOfDays
                };
                break;


            case RecurrencePattern.RecurrencePatternType.Weekly:
                scanSchedule.RecurrencePattern.WeeklyRecurrence = new WeeklyRecurrence
                {
                    DayOfWeek = _updateScanScheduleParameters.RecurrencePattern.WeeklyRecurrence!.DayOfWeek
                };
                break;


            case RecurrencePattern.RecurrencePatternType.Monthly:
                scanSchedule.RecurrencePattern.MonthlyRecurrence = new MonthlyRecurrence
                {
                    DayOfMonth            = _updateScanScheduleParameters.RecurrencePattern.MonthlyRecurrence!.DayOfMonth,
                    EveryNumberOfMonths = _updateScanScheduleParameters.RecurrencePattern.MonthlyRecurrence.EveryNumberOfMonths
                };
                break;

            // Enum.TryParse also accepts numeric strings, so a parsed value that is none of the
            // four types handled lands here. The exception leaves Execute after the storage was
            // read but before any event or write.
            default:
                throw new ArgumentOutOfRangeException();
        }

        // a. Remove the scan schedule from the scheduler
        var queueEvent = new RemoveScansFromSchedulerEvent()
        {
            ScanScheduleIds = new List<string>() { scanSchedule.Id }
        };
        // The remove event goes out before the database write. The add event below carries only
        // the schedule id and is published after the write completes.
        await _eventBusService.Publish(queueEvent, cancellationToken).ConfigureAwait(false);



        // b. Update scan schedule in db
        await _storageProvider.UpdateScanSchedule(scanSchedule, _storageId, ScanScheduleUpdateDefinitions.ScanSchedule(scanSchedule),  cancellationToken)
              .ConfigureAwait(false);

        // c. Add the job to scan scheduler
        var addScanScheduleEvent = new AddNewScanScheduleEvent()
        {
            ScanScheduleId = scanSchedule.Id
        };
        await _eventBusService.Publish(addScanScheduleEvent, cancellationToken).ConfigureAwait(false);

        // Success is returned only after both publishes and the write have completed; the response
        // carries no schedule data.
        return RestResponse.Success;
    }
}
