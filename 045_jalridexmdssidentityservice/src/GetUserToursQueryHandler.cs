/*
 * Loads the tours recorded for a user from the tours repository and returns them. If the
 * repository throws anything other than a cancellation, it returns a generic error response
 * instead.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.identity.service;

internal sealed class GetUserToursQueryHandler
    : IRequestHandler<GetUserToursQueryRequest, GetUserToursQueryResponse>
{
    private IUserToursRepository _userToursRepository;

    public GetUserToursQueryHandler(IUserToursRepository userToursRepository) =>
        _userToursRepository = userToursRepository;

    public async Task<GetUserToursQueryResponse> Handle(
        GetUserToursQueryRequest request,
        CancellationToken cancellationToken)
    {
        // A token that is already cancelled throws here. A cancellation during the repository call
        // is excluded by the catch filter and also propagates.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            return new()
            {
                UserTours = await _userToursRepository.GetUserTours(request.UserId, cancellationToken),
            };
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Log.Error(exception, "Failed to get user tours.");
            return ReturnError();
        }
    }

    private static GetUserToursQueryResponse ReturnError()
    {
        return new()
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "An error occurred",
        };
    }
}
