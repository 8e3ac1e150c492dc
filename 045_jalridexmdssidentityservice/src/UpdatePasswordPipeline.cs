/*
 * Resets a password from a secure token. The request is validated first; then the token is loaded,
 * its user fetched, the new password applied, the user's reset tokens removed and a
 * ResetPasswordCompletedEvent published. Each failing step returns an Error response and stops the
 * chain, except token removal, whose failure is only logged. The user is read a second time at the
 * end so the response carries its state after the change.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.identity.service;

internal class UpdatePasswordPipeline : IUpdatePasswordPipeline
{
    private readonly IValidateUserHelper _validateUserHelper;
    private readonly IResetTokenRepository _resetTokenRepository;
    private readonly IMediator _mediator;
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public UpdatePasswordPipeline(IValidateUserHelper validateUserHelper, IResetTokenRepository resetTokenRepository, IMediator mediator, IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider)
    {
        _validateUserHelper = validateUserHelper;
        _resetTokenRepository = resetTokenRepository;
        _mediator = mediator;
        _eventBusService = eventBusService;
        _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
    }

    public async Task<UpdatePasswordPipelineResponse> Handle(UpdatePasswordPipelineRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // These checks need no stored user, so they run before the token or the user is loaded.
        var errorResponse = await CheckForRequestErrors(request, cancellationToken);

        if (errorResponse != null)
        {
            return errorResponse;
        }

        // The token is looked up again after IsSecureTokenValid. A token missing at this point
        // gets the same invalid-token key and message as one that failed validation.
        var resetToken = await _resetTokenRepository.GetBySecureToken(request.SecureToken, cancellationToken);

        if (resetToken == null)
        {
            return new UpdatePasswordPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_FAILED_RESET_TOKEN_INVALID",
                ResponseMessage = "We were unable to reset your password."
            };
        }

        var getUserResponse = await _mediator.Send(new GetUserQueryRequest
        {
            Input = resetToken.UserId,
            QueryToCall = QueryToCall.GetById
        }, cancellationToken);

        // Either a non-success result or a missing user stops the reset, and the query's key and
        // message are passed through.
        if (getUserResponse.Result != HandlerResponse.ResultType.Success || getUserResponse.User is null)
        {
            return CreateErrorResponse(getUserResponse);
        }

        var updateUserResponse = await _mediator.Send(new UpdateUserPasswordCommandRequest
        {
            User = getUserResponse.User,
            NewPassword = request.NewPassword
        }, cancellationToken);

        if (updateUserResponse.Result != HandlerResponse.ResultType.Success)
        {
            // The update command's own key and message are passed through.
            return CreateErrorResponse(updateUserResponse);
        }

        // Removes tokens by user id rather than by the token that was used. The password has
        // already changed by now, so a failure is logged and the pipeline continues.
        var resetTokenDeleted = await _resetTokenRepository.DeleteByUserId(resetToken.UserId, cancellationToken);

        if (!resetTokenDeleted)
        {
            Log.Error("Failed to remove resetToken for {UserId}", resetToken.UserId);
        }

        // The tenant comes from the injected provider, not from the token or the user.
        await _eventBusService.Publish(new ResetPasswordCompletedEvent
        {
            UserId = resetToken.UserId,
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);

        // Read again after the update so the returned User reflects the change.
        var updatedUser = await _mediator.Send(new GetUserQueryRequest
        {
            Input = resetToken.UserId,
            QueryToCall = QueryToCall.GetById
        }, cancellationToken);

        if (updatedUser.Result != HandlerResponse.ResultType.Success && updatedUser.User is null)
        {
            // Called with no argument, so the generic key and message are used.
            return CreateErrorResponse();
        }

        return new UpdatePasswordPipelineResponse
        {
            Result = HandlerResponse.ResultType.Success,
            User = updatedUser.User
        };
    }

    private async Task<UpdatePasswordPipelineResponse?> CheckForRequestErrors(UpdatePasswordPipelineRequest request, CancellationToken cancellationToken)
    {
        // The checks run in order (matching confirmation, commonness, then token) and the first
        // failure is returned.
        if (!_validateUserHelper.DoesPasswordsMatch(request.NewPassword, request.NewPasswordConfirmation))
        {
            return new UpdatePasswordPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_FAILED_PASSWORD_DOES_NOT_MATCH",
                ResponseMessage = "The password and the confirmation password are not identical. Please make sure the passwords are identical"
            };
        }

        var isPasswordValid = await _validateUserHelper.IsPasswordCommon(request.NewPassword, cancellationToken);

        // A true result from IsPasswordCommon rejects the password as too easy to guess.
        if (isPasswordValid)
        {
            return new UpdatePasswordPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_REGISTER_FAILED_PASSWORD_TOO_COMMON",
                ResponseMessage = "The password you have provided is too easy to guess. Please enter a stronger password"
            };
        }

        var isValidToken = await _validateUserHelper.IsSecureTokenValid(request.SecureToken, cancellationToken);

        // Null tells Handle that every check passed and it should continue.
        return !isValidToken
            ? new UpdatePasswordPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_FAILED_RESET_TOKEN_INVALID",
                ResponseMessage = "We were unable to reset your password."
            }
            : null;
    }

    /// <summary>
    /// Copies key and message from the given response and falls back to the generic ones when it or
    /// its fields are null. The result is always Error.
    /// </summary>
    private static UpdatePasswordPipelineResponse CreateErrorResponse(HandlerResponse? errorResponse = null) =>
        new()
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = errorResponse?.ResponseKey ?? "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = errorResponse?.ResponseMessage ?? "An error occurred"
        };
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
internal sealed class UpdatePasswordPipelineRequest : IRequest<UpdatePasswordPipelineResponse>
{
    /// <summary>
    /// All three are required. The two passwords are compared by DoesPasswordsMatch before any
    /// lookup.
    /// </summary>
    public required string NewPassword { get; set; }
    public required string NewPasswordConfirmation { get; set; }
    public required string SecureToken { get; set; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class UpdatePasswordPipelineResponse : HandlerResponse
{
    public User? User { get; init; }
}
