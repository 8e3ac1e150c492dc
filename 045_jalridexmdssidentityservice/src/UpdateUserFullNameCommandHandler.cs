/*
 * Replaces a user's full name after two validation steps and a repository write, then reloads the
 * user with its roles from IAbacRepository for the Success response. Every failure returns the
 * same error key and message, whether it is a blank value, a pattern mismatch or a false result
 * from IUserRepository.Update. A caller therefore cannot tell these failures apart.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using MediatR;

namespace jalridex.mdss.identity.service;

internal partial class UpdateUserFullNameCommandHandler : IRequestHandler<UpdateUserFullNameCommandRequest, UpdateUserPipelineResponse>
{
    private readonly IUserRepository _userRepository;
    private readonly IAbacRepository _abacRepository;

    public UpdateUserFullNameCommandHandler(IUserRepository userRepository, IAbacRepository abacRepository)
    {
        _userRepository = userRepository;
        _abacRepository = abacRepository;
    }

    public async Task<UpdateUserPipelineResponse> Handle(UpdateUserFullNameCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Null or blank input is rejected first; IsMatch would throw on null.
        if (string.IsNullOrWhiteSpace(request.NewFullName))
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_UPDATE_USER_FAILED_FULL_NAME_INVALID",
                ResponseMessage = "Failed to update account information. Unable to update your full name"
            };
        }

        if (!FullNameRegex().IsMatch(request.NewFullName))
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_UPDATE_USER_FAILED_FULL_NAME_INVALID",
                ResponseMessage = "Failed to update account information. Unable to update your full name"
            };
        }

        // A false result from Update ends the request before the user is reloaded.
        var isUpdated = await _userRepository.Update(request.User.Id, UserUpdateDefinitions.FullName(request.NewFullName), cancellationToken);
        if (!isUpdated)
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_UPDATE_USER_FAILED_FULL_NAME_INVALID",
                ResponseMessage = "Failed to update account information. Unable to update your full name"
            };
        }

        // The user is read back so the returned DTO reflects what was stored.
        var updatedUser = await _userRepository.GetById(request.User.Id, cancellationToken);
        var userRoleList = await _abacRepository.GetUserRoles(request.User.Id, cancellationToken);

        return new UpdateUserPipelineResponse
        {
            Result = HandlerResponse.ResultType.Success,
            UpdatedUser = updatedUser.ToDtoNullable(userRoleList)
        };
    }

    /// <summary>
    /// Allows 3 to 70 characters drawn only from Unicode letters, combining marks, space,
    /// apostrophe, comma, period and hyphen. Abc matches, Ab is too short, and any digit makes the
    /// match fail.
    /// </summary>
    [GeneratedRegexAttribute(@"^[\p{L}\p{M} ',.-]{3,70}$")]
    private static partial Regex FullNameRegex();
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
internal sealed class UpdateUserFullNameCommandRequest : IRequest<UpdateUserPipelineResponse>
{
    public required User User { get; init; }

    public string NewFullName { get; init; }
}
