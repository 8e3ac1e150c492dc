/*
 * Records a tour for a user by upserting it through the tours repository, then maps the outcome to
 * a success response or a generic error response.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.identity.service;

internal class FinalizeUserTourCommandHandler : IRequestHandler<FinalizeUserTourCommandRequest, FinalizeUserTourCommandResponse>
{
    private IUserToursRepository _userToursRepository;

    public FinalizeUserTourCommandHandler(IUserToursRepository userToursRepository) =>
        _userToursRepository = userToursRepository;

    public async Task<FinalizeUserTourCommandResponse> Handle(FinalizeUserTourCommandRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // A false return and a thrown exception both end in the same error response; only the
            // log entry differs.
            bool success = await _userToursRepository.UpsertUserTour(request.UserId, request.TourType, cancellationToken);

            if (success)
            {
                return new()
                {
                    Result = HandlerResponse.ResultType.Success,
                };
            }

            Log.Error("Failed to finalize user tour.");
            return ReturnError();
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // The filter lets OperationCanceledException propagate to the caller instead of
            // turning it into an error response.
            Log.Error(exception, "Failed to finalize user tour.");
            return ReturnError();
        }
    }
    /// <summary>
    /// Builds the shared error response with the generic message key and text.
    /// </summary>
    private static FinalizeUserTourCommandResponse ReturnError()
    {
        return new()
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "An error occurred",
        };
    }
}
