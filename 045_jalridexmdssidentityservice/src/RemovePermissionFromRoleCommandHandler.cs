/*
 * Removes a permission from a role in three ordered steps: load the role, confirm the permission
 * is currently assigned to it, then ask the ABAC repository to remove the link. The not-found and
 * not-assigned cases return Error before any write. A false result from the removal returns
 * InternalError with the generic error key.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

internal sealed class RemovePermissionFromRoleCommandHandler(IAbacRepository abacRepository)
	: IRequestHandler<RemovePermissionFromRoleCommandRequest, RemovePermissionFromRoleCommandResponse>
{
	private IAbacRepository _abacRepository = abacRepository;

	public async Task<RemovePermissionFromRoleCommandResponse> Handle(
		RemovePermissionFromRoleCommandRequest request, 
		CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		
		// Check if role exists
		var role = await _abacRepository.GetRoleById(request.RoleId, cancellationToken);
		if (role == null)
		{
			return new RemovePermissionFromRoleCommandResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseKey = "REST_API_MSG_ABAC_ROLE_NOT_FOUND",
				ResponseMessage = "The role could not be found"
			};
		}

		// Check if permission is in role
		if (!role.Permissions.Any(p => p.Id == request.PermissionId))
		{
			// Membership is tested only against the permissions loaded with the role, so an
			// identifier that matches no permission at all also lands here. For example, a role
			// holding A and B given C returns this Error, and RemovePermissionFromRole is never
			// called.
			return new RemovePermissionFromRoleCommandResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseKey = "REST_API_MSG_ABAC_PERMISSION_NOT_IN_ROLE",
				ResponseMessage = "This permission is not assigned to the role"
			};
		}
		
		// Remove permission
		var isRemoved = await _abacRepository.RemovePermissionFromRole(request.RoleId, request.PermissionId, cancellationToken);
		if (!isRemoved)
		{
			return new RemovePermissionFromRoleCommandResponse
			{
				Result = HandlerResponse.ResultType.InternalError,
				ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
				ResponseMessage = "An error occurred"
			};
		}
		
		return new RemovePermissionFromRoleCommandResponse
		{
			Result = HandlerResponse.ResultType.Success,
			ResponseKey = "REST_API_MSG_SUCCESS",
			ResponseMessage = "Successful request"
		};
	}
}
