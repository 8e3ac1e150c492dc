/*
 * Passes the query request to the repository's filtered lookup and returns the matching users with
 * the total count. If the lookup fails, it returns a generic error response instead.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.identity.service;

internal class GetAllActiveUsersCommandHandler
    (IUserRepository userRepository) : IRequestHandler<GetUsersQueryRequest, GetUsersPipelineResponse>
{
    private IUserRepository _userRepository = userRepository;

    public async Task<GetUsersPipelineResponse> Handle(GetUsersQueryRequest request, CancellationToken cancellationToken)
    {
        // A token that is already cancelled throws here, outside the try. Once inside the try, the
        // unfiltered catch turns every exception, cancellation included, into the error response.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            (IEnumerable<User> users, int totalCount) =
                await _userRepository.GetFilteredUsersAsync(request, cancellationToken);

            return new()
            {
                Result = HandlerResponse.ResultType.Success,
                UserEntries = users,
                TotalCount = totalCount
            };
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Failed to get users.");
            return new()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred",
            };
        }
    }
}
