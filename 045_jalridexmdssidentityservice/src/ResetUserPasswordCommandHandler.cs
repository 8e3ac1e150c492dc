/*
 * Checks a new password for a user's reset and hands the write to
 * IUpdateUserHelper.UpdateUserPassword only when every check passes, returning that helper's
 * response unchanged. The checks run cheapest first: a local length test, then an awaited
 * common-password lookup, then a comparison with the user's stored hash. The first check that
 * fails returns an Error response with its own key and message.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

internal class ResetUserPasswordCommandHandler : IRequestHandler<ResetUserPasswordCommandRequest, UpdateUserPipelineResponse>
{
    private readonly IValidateUserHelper _validateUserHelper;
    private readonly IUpdateUserHelper _updateUserHelper;

    public ResetUserPasswordCommandHandler(IValidateUserHelper validateUserHelper, IUpdateUserHelper updateUserHelper)
    {
        _validateUserHelper = validateUserHelper;
        _updateUserHelper = updateUserHelper;
    }

    public async Task<UpdateUserPipelineResponse> Handle(ResetUserPasswordCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // IsNullOrWhiteSpace also covers null, so the Length read never sees null. Length counts
        // UTF-16 chars: an 11-char password is rejected and a 12-char one moves on to the
        // common-password lookup.
        if (string.IsNullOrWhiteSpace(request.NewPassword)
            || request.NewPassword.Length < 12)
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_PASSWORD_MIN_CHAR",
                ResponseMessage = "Password must be at least 12 characters long"
            };
        }

        bool isPasswordCommon = await _validateUserHelper.IsPasswordCommon(request.NewPassword, cancellationToken);
        if (isPasswordCommon)
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_UPDATE_USER_FAILED_PASSWORD_TOO_COMMON",
                ResponseMessage = "Failed to update account information. The password you have provided is too easy to guess. Please enter a stronger password"
            };
        }

        // Rejects a new password that matches the hash already stored for request.User, so a reset
        // cannot keep the current password.
        if (_validateUserHelper.DoesPasswordHashMatch(request.User, request.NewPassword))
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_UPDATE_USER_FAILED_NEW_PASSWORD_MATCHED_OLD_PASSWORD",
                ResponseMessage = "Failed to update account information. New password matches the old one"
            };
        }

        var updateResponse = await _updateUserHelper.UpdateUserPassword(request.User, request.NewPassword, cancellationToken);
        return updateResponse;
    }
}

/// <summary>
/// Carries the user to reset and the candidate password. NewPassword is not required, so an unset
/// value reaches Handle as null and is rejected by the length check.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
internal sealed class ResetUserPasswordCommandRequest : IRequest<UpdateUserPipelineResponse>, IBlockDuringReEncryption
{
    public required User User { get; init; }

    public string NewPassword { get; init; }
}
