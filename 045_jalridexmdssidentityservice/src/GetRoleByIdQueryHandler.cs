/*
 * Loads a role by identifier through the ABAC repository and returns it as a DTO that includes its
 * permissions. When the lookup yields null, it returns an Error response with the role-not-found
 * key.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

internal sealed class GetRoleByIdQueryHandler(IAbacRepository abacRepository)
	: IRequestHandler<GetRoleByIdQueryRequest, GetRoleByIdQueryResponse>
{
	private IAbacRepository _abacRepository = abacRepository;

	public async Task<GetRoleByIdQueryResponse> Handle(
		GetRoleByIdQueryRequest request, 
		CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		
		var role = await _abacRepository.GetRoleById(request.RoleId, cancellationToken);
		
		if (role == null)
		{
			return new GetRoleByIdQueryResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseKey = "REST_API_MSG_ABAC_ROLE_NOT_FOUND",
				ResponseMessage = "The role could not be found"
			};
		}
		
		// includePermissions is fixed to true here, unlike the list query, where the caller
		// chooses.
		return new GetRoleByIdQueryResponse
		{
			Result = HandlerResponse.ResultType.Success,
			ResponseKey = "REST_API_MSG_SUCCESS",
			ResponseMessage = "Successful request",
			Role = role.ToDto(includePermissions: true)
		};
	}
}
