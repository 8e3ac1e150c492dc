/*
 * Changes a user's email after two format checks, taking one of two paths chosen by IsSsoUser. A
 * local user must supply the current password, which is verified against the stored hash, salt and
 * algorithm, and the new address must not already be in local use. An SSO user skips both checks
 * and only needs the repository update to succeed. Both paths then reload the user and its roles
 * from IAbacRepository for a Success response that carries no response key or message.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

internal partial class UpdateUserEmailCommandHandler : IRequestHandler<UpdateUserEmailCommandRequest, UpdateUserPipelineResponse>
{
    private readonly IUserRepository _userRepository;
    private readonly IAbacRepository _abacRepository;
    private readonly IValidateUserHelper _validateUserHelper;

    public UpdateUserEmailCommandHandler(IUserRepository userRepository, IAbacRepository abacRepository,
        IValidateUserHelper validateUserHelper)
    {
        _userRepository = userRepository;
        _abacRepository = abacRepository;
        _validateUserHelper = validateUserHelper;
    }

    public async Task<UpdateUserPipelineResponse> Handle(UpdateUserEmailCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Checked before the regex so that an empty or null address gets its own key instead of a
        // format error; Regex.IsMatch would throw on null.
        if (string.IsNullOrWhiteSpace(request.NewEmail))
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_EMAIL_NOT_PROVIDED",
                ResponseMessage = "Email not provided"
            };
        }

        if (!EmailPatternRegex().IsMatch(request.NewEmail))
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_EMAIL_FORMAT_INVALID",
                ResponseMessage = "Email format is invalid"
            };
        }

        // Declared here but assigned only after the branch, once the update has succeeded on
        // either path.
        List<Role> userRoleList;
        if (!request.IsSsoUser)
        {
            // Users with no stored algorithm are verified with Sha256Legacy.
            var isPasswordValid = PasswordHasher.VerifyHash(request.CurrentPassword, request.User.PasswordHash,
                request.User.PasswordSalt, request.User.PasswordHashAlgorithm ?? PasswordHashAlgorithm.Sha256Legacy);
            if (!isPasswordValid)
            {
                return new UpdateUserPipelineResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_INVALID_PASSWORD",
                    ResponseMessage = "Invalid password."
                };
            }

            // The || short-circuits, so the update runs only when the address is not already in
            // local use by another user. A failed update is reported the same way as a taken address.
            var isEmailUsed = (request.NewEmail != request.User.Email && await _validateUserHelper.IsLocalEmailUsed(request.NewEmail, cancellationToken)) ||
                !await _userRepository.Update(request.User.Id, UserUpdateDefinitions.Email(request.NewEmail), cancellationToken);

            if (isEmailUsed)
            {
                return new UpdateUserPipelineResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_UPDATE_USER_FAILED_EMAIL_INVALID",
                    ResponseMessage =
                        "Failed to update account information. This email address has already been used"
                };
            }
        }
        else
        {

            // SSO users are asked for no current password and get no local-use lookup, so a false
            // result is the only failure here. It is reported with the same already-used key as on
            // the local path.
            var isUpdated = await _userRepository.Update(request.User.Id, UserUpdateDefinitions.Email(request.NewEmail), cancellationToken);
            if (!isUpdated)
            {

                return new UpdateUserPipelineResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_UPDATE_USER_FAILED_EMAIL_INVALID",
                    ResponseMessage =
                        "Failed to update account information. This email address has already been used"
                };
            }
        }

        // Reads the user back after the write so the DTO reflects the stored address.
        var updatedUser = await _userRepository.GetById(request.User.Id, cancellationToken);
        userRoleList = await _abacRepository.GetUserRoles(request.User.Id, cancellationToken);

        return new UpdateUserPipelineResponse
        {
            Result = HandlerResponse.ResultType.Success,
            UpdatedUser = updatedUser.ToDtoNullable(userRoleList)
        };
    }

    [GeneratedRegex(@"^[a-zA-Z0-9.!#$%&'*+\/=?^_`{|}~-]+@[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?(?:\.[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?)*$")]
    private static partial Regex EmailPatternRegex();
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
internal sealed class UpdateUserEmailCommandRequest : IRequest<UpdateUserPipelineResponse>
{
    public required User User { get; init; }

    public string CurrentPassword { get; init; }

    public string NewEmail { get; init; }
    public bool IsSsoUser { get; init; }
}
