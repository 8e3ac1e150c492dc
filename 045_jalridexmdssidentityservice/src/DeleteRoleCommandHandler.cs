/*
 * Deletes a role only after two checks against the ABAC repository: the role must exist, and it
 * must have no active role bindings. Each failed check returns an Error response with its own key
 * and stops before any write. Only a false result from the delete itself yields InternalError.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace jalridex.mdss.identity.service;

internal sealed class DeleteRoleCommandHandler(IAbacRepository abacRepository)
	: IRequestHandler<DeleteRoleCommandRequest, DeleteRoleCommandResponse>
{
	private IAbacRepository _abacRepository = abacRepository;

	public async Task<DeleteRoleCommandResponse> Handle(DeleteRoleCommandRequest request, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// Validate role exists
		var role = await _abacRepository.GetRoleById(request.RoleId, cancellationToken);
		if (role == null)
		{
			return new DeleteRoleCommandResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseKey = "REST_API_MSG_ABAC_ROLE_NOT_FOUND",
				ResponseMessage = "The role could not be found"
			};
		}

		// Check if role is bound to users
		var hasActiveBindings = await _abacRepository.HasActiveRoleBindings(role.Id, cancellationToken);
		// The binding check uses the Id of the loaded role rather than the request's RoleId. A
		// role still bound to a user is refused with Error before DeleteRole is called.
		if (hasActiveBindings)
		{
			return new DeleteRoleCommandResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseKey = "REST_API_MSG_ABAC_ROLE_IN_USE",
				ResponseMessage = "The role cannot be deleted because it is assigned to one or more users"
			};
		}

		// Delete role
		var isDeleted = await _abacRepository.DeleteRole(role.Id, cancellationToken);
		// A false return from DeleteRole is treated as a server-side failure (InternalError),
		// distinct from the Error results above that describe the request.
		if (!isDeleted)
		{
			return new DeleteRoleCommandResponse
			{
				Result = HandlerResponse.ResultType.InternalError,
				ResponseKey = "REST_API_MSG_ABAC_ROLE_DELETE_FAILED",
				ResponseMessage = "The role could not be deleted"
			};
		}
		
		return new DeleteRoleCommandResponse
		{
			Result = HandlerResponse.ResultType.Success,
			ResponseKey = "REST_API_MSG_SUCCESS",
			ResponseMessage = "Successful request"
		};
	}
}
