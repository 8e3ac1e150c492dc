/*
 * Fetches every role from the ABAC repository and maps each to a DTO. Permissions are attached
 * only when the request's IncludePermissions flag is set.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

internal sealed class GetRolesQueryHandler(IAbacRepository AbacRepository) 
	: IRequestHandler<GetRolesQueryRequest, GetRolesQueryResponse> {
	private IAbacRepository _abacRepository = AbacRepository;

	public async Task<GetRolesQueryResponse> Handle(
		GetRolesQueryRequest request,
		CancellationToken cancellationToken) {
		cancellationToken.ThrowIfCancellationRequested();
		
		var roles = await _abacRepository.GetAllRoles(cancellationToken);
		// ToList forces the mapping now, so the response carries a concrete list. No ResponseKey
		// or ResponseMessage is set on this success path.
		var rolesDto = roles
			.Select(role => role.ToDto(
				includePermissions: request.IncludePermissions))
			.ToList();
		
		return new GetRolesQueryResponse {
			Result = HandlerResponse.ResultType.Success,
			Roles = rolesDto
		};
	}
}
