/*
 * Changes another user's role in two stores. First the role field on the user record is written
 * through IUserRepository, then the user's role bindings in IAbacRepository are cleared and
 * replaced by one binding for the mapped role. Before any write, Handle checks the role value, the
 * target id, that callers are not changing their own role, and that the target exists, in that
 * order. After both writes the user and its roles are read back for the Success response.
 * Exceptions other than cancellation are logged and returned as the generic error, including those
 * rethrown by UpdateUserAbacRoleAsync.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.identity.service;

internal class UpdateUserRoleCommandHandler : IRequestHandler<UpdateUserRoleCommandRequest, UpdateUserPipelineResponse>
{
    private readonly IUserRepository _userRepository;
    private readonly IAbacRepository _abacRepository;

    public UpdateUserRoleCommandHandler(IUserRepository userRepository, IAbacRepository AbacRepository)
    {
        _userRepository = userRepository;
        _abacRepository = AbacRepository;
    }

    public async Task<UpdateUserPipelineResponse> Handle(UpdateUserRoleCommandRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var currentUserId = request.CurrentUserId;
            var userToUpdate = request.UserId;
            var newRole = request.UserRole;

            if (newRole == UserRole.Invalid)
            {
                return new UpdateUserPipelineResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_USER_ROLE_INVALID",
                    ResponseMessage = "User Role is invalid"
                };
            }

            // UserId is not required, so a missing or blank id gets the not-found key. That case
            // returns Error; NotFound is used only when the lookup below returns null.
            if (string.IsNullOrWhiteSpace(userToUpdate))
            {
                return new UpdateUserPipelineResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_UPDATE_USER_ROLE_FAILED_USER_NOT_FOUND",
                    ResponseMessage = "Failed to update user role. User does not exist"
                };
            }

            // string.Equals compares ordinally and is case-sensitive, so ids that differ only in
            // case are treated as different users.
            if (string.Equals(currentUserId, userToUpdate))
            {
                return new UpdateUserPipelineResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_UPDATE_USER_ROLE_FAILED_CURRENT_USER_IS_THE_SAME_AS_TARGET_USER",
                    ResponseMessage = "Failed to update user role. The role of the currently logged user cannot be changed"
                };
            }

            var userToBeUpdated = await _userRepository.GetById(userToUpdate, cancellationToken);
            if (userToBeUpdated is null)
            {
                return new UpdateUserPipelineResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseKey = "REST_API_MSG_UPDATE_USER_ROLE_FAILED_USER_NOT_FOUND",
                    ResponseMessage = "Failed to update user role. User does not exist"
                };
            }

            // The stored role is written before the bindings are changed. If binding replacement
            // then fails, the new role stays and an error is returned.
            var isConfigurationUpdated = await _userRepository.Update(userToUpdate,
            UserUpdateDefinitions.Role(newRole),
            cancellationToken);
            if (!isConfigurationUpdated)
            {
                return GetErrorOccuredResponse();
            }

            await UpdateUserAbacRoleAsync(userToUpdate, newRole, cancellationToken);

            // The user is read again after both writes. A null here is reported as the generic
            // error rather than NotFound; once it is non-null, ToDto is used instead of
            // ToDtoNullable.
            var updatedUser = await _userRepository.GetById(userToUpdate, cancellationToken);
            if (updatedUser is null)
            {
                return GetErrorOccuredResponse();
            }

            var userRoleList = await _abacRepository.GetUserRoles(updatedUser.Id, cancellationToken);

            var updatedUserDto = updatedUser.ToDto(userRoleList);

            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_UPDATE_USER_ROLE_SUCCESS",
                ResponseMessage = "Successfully updated user role",
                UpdatedUser = updatedUserDto
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error(ex, "Failed to update user role.");
            return GetErrorOccuredResponse();
        }
    }

    /// <summary>
    /// Removes each existing binding of the user one at a time, then adds a single binding to the
    /// role whose name AbacRoleMapper gives for newRole. If the mapper returns null, or no role has
    /// that name, the user is left with no bindings; for example, a user with two bindings ends
    /// with zero. Errors are logged with the user id and rethrown to Handle.
    /// </summary>
    private async Task UpdateUserAbacRoleAsync(string userId, UserRole newRole, CancellationToken cancellationToken)
    {
        try
        {
            var existingRoleBindings = await _abacRepository.GetRoleBindingsByUserId(userId, cancellationToken);

            foreach (var binding in existingRoleBindings)
            {
                await _abacRepository.DeleteRoleBinding(binding.Id, cancellationToken);
            }

            var abacRoleName = AbacRoleMapper.MapUserRoleToAbacRole(newRole);
            if (abacRoleName is null)
            {
                return;
            }

            var newRoleBinding = await _abacRepository.GetRoleByName(abacRoleName, cancellationToken);

            if (newRoleBinding is not null)
            {
                // Each binding gets a fresh Guid id and a UTC CreatedAt, and ExpiresAt is left
                // null.
                var roleBinding = new RoleBinding
                {
                    Id = Guid.NewGuid(),
                    UserId = userId,
                    RoleId = newRoleBinding.Id,
                    ExpiresAt = null,
                    CreatedAt = DateTime.UtcNow
                };

                await _abacRepository.AddRoleBinding(roleBinding, cancellationToken);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error(ex, "Failed to update Abac role for user {UserId}", userId);
            throw;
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

/// <summary>
/// CurrentUserId is the caller's id. Handle compares it with UserId so that users cannot change
/// their own role.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class UpdateUserRoleCommandRequest : IRequest<UpdateUserPipelineResponse>
{
    internal required string CurrentUserId { get; init; }

    internal string UserId { get; init; }

    internal required UserRole UserRole { get; init; }
}
