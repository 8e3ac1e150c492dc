/*
 * Hands the user's identifier and the requested role identifiers to the ABAC repository in a
 * single replacement call. The handler performs no validation of its own.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

internal sealed class ReplaceUserRolesCommandHandler(IAbacRepository abacRepository)
	: IRequestHandler<ReplaceUserRolesCommandRequest, ReplaceUserRolesCommandResponse>
{
	private IAbacRepository _abacRepository = abacRepository;

	public async Task<ReplaceUserRolesCommandResponse> Handle(
		ReplaceUserRolesCommandRequest request, 
		CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		
		// Replaces all user role bindings
		await _abacRepository.ReplaceUserRoleBindings(request.UserId, request.RoleIds, cancellationToken);
	
		// Success is returned whenever the replacement call completes without throwing, since no
		// result from it is inspected.
		return new ReplaceUserRolesCommandResponse
		{
			Result = HandlerResponse.ResultType.Success,
			ResponseKey = "REST_API_MSG_SUCCESS",
			ResponseMessage = "Successful request"
		};
	}
}
