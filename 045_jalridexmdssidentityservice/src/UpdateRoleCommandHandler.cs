/*
 * Updates a role's name and permissions after a chain of checks that each return Error early: the
 * role must exist, the new name must not belong to another role, and each permission identifier
 * must resolve. No write happens until every check passes. UpdateRole then runs once with the
 * request's values, and a false result from it becomes InternalError.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace jalridex.mdss.identity.service;

internal sealed class UpdateRoleCommandHandler(IAbacRepository abacRepository)
	: IRequestHandler<UpdateRoleCommandRequest, UpdateRoleCommandResponse>
{
	private IAbacRepository _abacRepository = abacRepository;

	public async Task<UpdateRoleCommandResponse> Handle(
		UpdateRoleCommandRequest request, 
		CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// Validate role exists
		var role = await _abacRepository.GetRoleById(request.RoleId, cancellationToken);
		if (role == null)
		{
			return new UpdateRoleCommandResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseKey = "REST_API_MSG_ABAC_ROLE_NOT_FOUND",
				ResponseMessage = "The role could not be found"
			};
		}

		// Check for name conflict with different role
		var existingRole = await _abacRepository.GetRoleByName(request.NewName, cancellationToken);
		// Finding the same role by name is not a conflict, so keeping the current name passes. For
		// example, renaming R1 to its own name finds R1 and continues, while a name held by R2 is
		// refused.
		if (existingRole != null && existingRole.Id != request.RoleId)
		{
			return new UpdateRoleCommandResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseKey = "REST_API_MSG_ABAC_ROLE_ALREADY_EXISTS",
				ResponseMessage = "A role with this name already exists"
			};
		}

		// Validate permission IDs if provided
		if (request.PermissionIds.Count > 0)
		{
			// Looks up each identifier in order and stops at the first that returns null. With ids
			// [A, missing, B], for example, B is never queried.
			foreach (var pid in request.PermissionIds)
			{
				var permission = await _abacRepository.GetPermissionById(pid, cancellationToken);
				if (permission == null)
				{
					return new UpdateRoleCommandResponse
					{
						Result = HandlerResponse.ResultType.Error,
						ResponseKey = "REST_API_MSG_ABAC_INVALID_PERMISSION",
						ResponseMessage = "The specified permission does not exist"
					};
				}
			}
		}
		
		// Update role
		var isUpdated = await _abacRepository.UpdateRole(request.RoleId, request.NewName, request.PermissionIds, cancellationToken);
		if (!isUpdated)
		{
			return new UpdateRoleCommandResponse
			{
				Result = HandlerResponse.ResultType.InternalError,
				ResponseKey = "REST_API_MSG_ABAC_ROLE_UPDATE_FAILED",
				ResponseMessage = "The role could not be updated"
			};
		}
		
		return new UpdateRoleCommandResponse
		{
			Result = HandlerResponse.ResultType.Success,
			ResponseKey = "REST_API_MSG_SUCCESS",
			ResponseMessage = "Successful request"
		};
	}
}
