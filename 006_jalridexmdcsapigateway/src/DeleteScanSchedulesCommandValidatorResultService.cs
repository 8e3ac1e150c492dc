/*
 * Turns a failed schedule-deletion validation into a response. Only the first error is read: if
 * its property is ScanScheduleIds, the response is FailedInvalidListOfIds with the localization
 * key and message. An error on any other property gives a bare Success response.
 */
using FluentValidation.Results;

namespace jalridex.mdcs.api.gateway;

public sealed class DeleteScanSchedulesCommandValidatorResultService : IValidationResultService<DeleteScanSchedulesCommandResponse>
{
    public DeleteScanSchedulesCommandResponse GetResult(ValidationResult validationResult)
    {
        // First throws on an empty Errors list, so this must only be called for an invalid result,
        // as the handler does.
        ValidationFailure validationFailure = validationResult.Errors.First();
        if (string.Equals(validationFailure.PropertyName, nameof(DeleteScanSchedulesCommandRequest.ScanScheduleIds)))
        {
            return new DeleteScanSchedulesCommandResponse
            {
                Result = DeleteScanSchedulesCommandResponse.ResultType.FailedInvalidListOfIds,
                ResponseKey = UiLocalizationKey.ScanSchedules.UnableToDeleteScanSchedulesInvalidListOfIds,
                ResponseMessage = UiLocalizationMessage.ScanSchedules.UnableToDeleteScanSchedulesInvalidListOfIds
            };
        }

        // No key or message is set on this path.
        return new DeleteScanSchedulesCommandResponse { Result = DeleteScanSchedulesCommandResponse.ResultType.Success };
    }
}
