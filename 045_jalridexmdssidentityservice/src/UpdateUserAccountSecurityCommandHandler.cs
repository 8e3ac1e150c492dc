/*
 * Writes a user's login-throttling state, the incremental login delay and the failed-login date,
 * through IUserRepository.Update. It then reloads the user and its roles from IAbacRepository and
 * returns them in a Success response. Any exception other than cancellation is logged and turned
 * into the generic error response, while OperationCanceledException propagates to the caller.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using Serilog;

namespace jalridex.mdss.identity.service;

internal class UpdateUserAccountSecurityCommandHandler : IRequestHandler<UpdateUserAccountSecurityCommandRequest, UpdateUserPipelineResponse>
{
    private readonly IUserRepository _userRepository;
    private readonly IAbacRepository _abacRepository;

    public UpdateUserAccountSecurityCommandHandler(IUserRepository userRepository, IAbacRepository abacRepository)
    {
        _userRepository = userRepository;
        _abacRepository = abacRepository;
    }

    public async Task<UpdateUserPipelineResponse> Handle(UpdateUserAccountSecurityCommandRequest request, CancellationToken cancellationToken)
    {
        try
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Update reports its outcome as a bool. False yields the generic error without
            // reloading the user.
            var isConfigurationUpdated = await _userRepository.Update(request.UserToUpdate.Id,
                UserUpdateDefinitions.AccountSecurity(request.IncrementalLoginDelay, request.FailedLoginDate),
                cancellationToken);

            if (!isConfigurationUpdated)
            {
                return GetErrorOccuredResponse();
            }

            var updateResponse = new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_UPDATE_USER_ROLE_SUCCESS",
                ResponseMessage = "Successfully updated user role"
            };

            // The user is read back after the write, so the returned DTO shows the stored values
            // rather than those in the request.
            var updatedUser = await _userRepository.GetById(request.UserToUpdate.Id, cancellationToken);
            var userRoleList = await _abacRepository.GetUserRoles(request.UserToUpdate.Id, cancellationToken);
            updateResponse.UpdatedUser = updatedUser.ToDtoNullable(userRoleList);

            return updateResponse;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The filter lets cancellation escape uncaught. Every other failure ends here,
            // including one from the reads after a successful write, so an Error can be returned
            // even though the update was stored.
            Log.Error(ex, "Failed to update user account Security.");
            return GetErrorOccuredResponse();
        }
    }

    private static UpdateUserPipelineResponse GetErrorOccuredResponse()
    {
        return new UpdateUserPipelineResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "An error occurred"
        };
    }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class UpdateUserAccountSecurityCommandRequest : IRequest<UpdateUserPipelineResponse>
{
    internal required User UserToUpdate { get; init; }

    internal required TimeSpan IncrementalLoginDelay { get; init; }

    internal required DateTime FailedLoginDate { get; init; }
}
