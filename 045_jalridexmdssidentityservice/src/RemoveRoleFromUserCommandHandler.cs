/*
 * Deletes one role binding through the ABAC repository with no existence check first. The boolean
 * result becomes either a Success or an InternalError response.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

internal sealed class RemoveRoleFromUserCommandHandler(IAbacRepository AbacRepository) 
	: IRequestHandler<RemoveRoleFromUserCommandRequest, RemoveRoleFromUserCommandResponse> {
	private IAbacRepository _abacRepository = AbacRepository;

	public async Task<RemoveRoleFromUserCommandResponse> Handle(
		RemoveRoleFromUserCommandRequest request,
		CancellationToken cancellationToken) {
		cancellationToken.ThrowIfCancellationRequested();
		
		// Remove role binding
		var isDeletedRoleBinding = await _abacRepository.DeleteRoleBinding(request.RoleBindingId, cancellationToken);
		// This path has no not-found outcome: any false from DeleteRoleBinding reports the generic
		// error key. All three response fields switch on that one flag.
		return new RemoveRoleFromUserCommandResponse {
			Result = isDeletedRoleBinding ? HandlerResponse.ResultType.Success : HandlerResponse.ResultType.InternalError,
			ResponseKey = isDeletedRoleBinding ? "REST_API_MSG_SUCCESS" : "REST_API_MSG_AN_ERROR_OCCURRED",
			ResponseMessage = isDeletedRoleBinding ?  "Successful request" : "An error occurred"
		};
	}
}
