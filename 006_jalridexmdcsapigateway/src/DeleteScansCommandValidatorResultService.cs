/*
 * Maps a failed delete-scans validation to a response by reading only the first error. A ScanIds
 * error becomes FailedInvalidListOfIds with a fixed key and message, and any other property gives
 * Success with neither.
 */
using FluentValidation.Results;

namespace jalridex.mdcs.api.gateway;

public sealed class DeleteScansCommandValidatorResultService : IValidationResultService<DeleteScansCommandResponse>
{
    public DeleteScansCommandResponse GetResult(ValidationResult validationResult)
    {
        // Errors must hold at least one entry, because First throws on an empty list.
        ValidationFailure validationFailure = validationResult.Errors.First();
        if (string.Equals(validationFailure.PropertyName, nameof(DeleteScansCommandRequest.ScanIds)))
        {
            return new DeleteScansCommandResponse
            {
                Result = DeleteScansCommandResponse.ResultType.FailedInvalidListOfIds,
                ResponseKey = "REST_API_MSG_UNABLE_TO_DELETE_SCANS_INVALID_LIST_OF_IDS",
                ResponseMessage = "We were unable to delete scans. The list of IDs is invalid."
            };
        }

        return new DeleteScansCommandResponse { Result = DeleteScansCommandResponse.ResultType.Success };
    }
}
