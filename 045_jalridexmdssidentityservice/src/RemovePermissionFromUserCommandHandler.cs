/*
 * Deletes one user-permission entry through the ABAC repository without any prior lookup. The
 * repository's boolean result is mapped straight onto the response.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

internal sealed class RemovePermissionFromUserCommandHandler(IAbacRepository AbacRepository) 
	: IRequestHandler<RemovePermissionFromUserCommandRequest, RemovePermissionFromUserCommandResponse> {
	private IAbacRepository _abacRepository = AbacRepository;

	public async Task<RemovePermissionFromUserCommandResponse> Handle(
		RemovePermissionFromUserCommandRequest request,
		CancellationToken cancellationToken) {
		cancellationToken.ThrowIfCancellationRequested();
		
		// Delete user permission
		var isDeletedPermission = await _abacRepository.DeleteUserPermission(request.UserPermissionId, cancellationToken);
		// All three fields follow the same flag: true gives Success with the success key, and
		// false gives InternalError with the generic error key. Unlike the role handlers, there is
		// no separate not-found outcome here.
		return new RemovePermissionFromUserCommandResponse {
			Result = isDeletedPermission ? HandlerResponse.ResultType.Success : HandlerResponse.ResultType.InternalError,
			ResponseKey = isDeletedPermission ? "REST_API_MSG_SUCCESS" : "REST_API_MSG_AN_ERROR_OCCURRED",
			ResponseMessage = isDeletedPermission ? "Successful request" : "An error occurred"
		};
	}
}
