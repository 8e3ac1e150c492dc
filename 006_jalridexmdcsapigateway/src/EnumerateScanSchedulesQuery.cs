/*
 * Builds one page of a storage's scan schedules for the API. It loads the storage named by the
 * paginator parameters and looks up the owner of each schedule. Schedules that fail the user,
 * recurrence-type or name filters are dropped; the rest are converted to DTOs and then paged.
 * Filtering happens before paging, so the total count and the creator list cover every match, not
 * only the returned page. A missing storage or a missing owner ends the run early with a failure
 * result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class EnumerateScanSchedulesQuery : IEnumerateScanSchedulesQuery
{
    private readonly IStorageProvider _storageProvider;
    private readonly IUserProvider _userProvider;
    private readonly PaginatorParams _paginatorParams;
    private readonly ScanScheduleFilter _scheduleFilter;

    public EnumerateScanSchedulesQuery(IStorageProvider storageProvider, IUserProvider userProvider,
        PaginatorParams paginatorParams, ScanScheduleFilter scheduleFilter)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
        _paginatorParams = paginatorParams ?? throw new ArgumentNullException(nameof(paginatorParams));
        _scheduleFilter = scheduleFilter ?? throw new ArgumentNullException(nameof(scheduleFilter));
    }

    public async Task<EnumerateScanSchedulesDto> Execute(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var storage = await _storageProvider.GetById(_paginatorParams.StorageId, cancellationToken).ConfigureAwait(false);
        if (storage == null)
        {
            return new EnumerateScanSchedulesDto
            {
                Result = EnumerateScanSchedulesDto.ResultType.StorageNotFound,
                ResponseKey = "REST_API_MSG_ENUMERATE_SCAN_SCHEDULES_FAILED_STORAGE_NOT_FOUND",
                ResponseMessage = "Failed to enumerate scan schedules because the requested storage was not found"
            };
        }

        var list = new List<ScanScheduleDto>();
        foreach (var scanSchedule in storage.ScanConfig.ScanSchedules)
        {
            var user = await _userProvider.GetById(scanSchedule.OwnerId, cancellationToken).ConfigureAwait(false);
            // An owner that cannot be found stops the whole enumeration. The schedules accepted so
            // far are returned unpaged, and no total count, response key or message is set.
            if (user == null)
            {
                return new EnumerateScanSchedulesDto
                {
                    Entries = list,
                    Result = EnumerateScanSchedulesDto.ResultType.UserNotFound
                };
            }

            // The user filter matches the owner's full name exactly and case-sensitively. A blank
            // filter turns it off.
            if (!string.IsNullOrWhiteSpace(_scheduleFilter.User) &&
                !string.Equals(user.FullName, _scheduleFilter.User, StringComparison.InvariantCulture))
                continue;

            // The DTO type is mapped to the domain enum by member name. If no domain member has
            // that name, the parse fails and the schedule is kept, the same as for All.
            if (_scheduleFilter.Type != RecurrencePatternTypeDto.All &&
                Enum.TryParse(_scheduleFilter.Type.ToString(),
                    out RecurrencePattern.RecurrencePatternType recurrencePatternType) &&
                scanSchedule.RecurrencePattern.Type != recurrencePatternType)
                continue;

            // The name filter is a case-insensitive substring test, so "night" matches "Nightly
            // backup".
            if (!string.IsNullOrWhiteSpace(_scheduleFilter.Name) &&
                !scanSchedule.Name.Contains(_scheduleFilter.Name, StringComparison.OrdinalIgnoreCase))
                continue;

            list.Add(ScanScheduleToScanScheduleDtoConverter.Convert(scanSchedule, user));
        }

        // Example: StartIndex 20, Count 10 and 25 matches give entries 20 to 24, while TotalCount
        // stays 25 and CreatedByUsers lists all 25 creators.
        var entryPage =
            list.Skip(_paginatorParams.StartIndex).Take(_paginatorParams.Count);

        return new EnumerateScanSchedulesDto
        {
            Entries = entryPage,
            TotalCount = list.Count,
            CreatedByUsers = list.Select(s => s.CreatedBy),
            Result = EnumerateScanSchedulesDto.ResultType.Success
        };
    }
}
