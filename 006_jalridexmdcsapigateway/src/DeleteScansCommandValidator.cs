/*
 * Fails a delete-scans request when ScanIds does not pass
 * ListValidator.IsListNotEmptyAndContainsValidIds, tagging the failure with the response key the
 * result service returns.
 */
using FluentValidation;

namespace jalridex.mdcs.api.gateway;

public class DeleteScansCommandValidator : AbstractValidator<DeleteScansCommandRequest>
{
    public DeleteScansCommandValidator()
    {
        RuleFor(c => c.ScanIds)
            .Must(ListValidator.IsListNotEmptyAndContainsValidIds)
            .WithName(nameof(DeleteScansCommandRequest.ScanIds))
            .WithDebugMessage("REST_API_MSG_UNABLE_TO_DELETE_SCANS_INVALID_LIST_OF_IDS");
    }
}
