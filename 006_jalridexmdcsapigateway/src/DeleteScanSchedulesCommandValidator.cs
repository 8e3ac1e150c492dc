/*
 * Fails a delete-schedules request when ScanScheduleIds does not pass
 * ListValidator.IsListNotEmptyAndContainsValidIds. The failure's property is ScanScheduleIds,
 * which the result service matches, and it carries the same localization key that service returns.
 */
using FluentValidation;

namespace jalridex.mdcs.api.gateway;

public class DeleteScanSchedulesCommandValidator : AbstractValidator<DeleteScanSchedulesCommandRequest>
{
    public DeleteScanSchedulesCommandValidator()
    {
        RuleFor(c => c.ScanScheduleIds)
            .Must(ListValidator.IsListNotEmptyAndContainsValidIds)
            .WithName(nameof(DeleteScanSchedulesCommandRequest.ScanScheduleIds))
            .WithDebugMessage(UiLocalizationKey.ScanSchedules.UnableToDeleteScanSchedulesInvalidListOfIds);
    }
}
