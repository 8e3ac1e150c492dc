/*
 * Reads all permissions from the ABAC repository and returns them as a materialized list of DTOs
 * with a Success result.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

internal sealed class GetPermissionsQueryHandler (IAbacRepository AbacRepository) 
	: IRequestHandler<GetPermissionsQueryRequest, GetPermissionsQueryResponse> {
	private IAbacRepository _abacRepository = AbacRepository;

	public async Task<GetPermissionsQueryResponse> Handle(
		GetPermissionsQueryRequest request,
		CancellationToken cancellationToken) {
		cancellationToken.ThrowIfCancellationRequested();
		
		var permissions = await _abacRepository.GetAllPermissions(cancellationToken);
		// ToList runs the DTO mapping here, so the response holds finished data. Only Result is
		// set, leaving ResponseKey and ResponseMessage at their defaults.
		return new GetPermissionsQueryResponse {
			Result = HandlerResponse.ResultType.Success,
			Permissions = permissions.ToDtos().ToList()
		};
	}
}
