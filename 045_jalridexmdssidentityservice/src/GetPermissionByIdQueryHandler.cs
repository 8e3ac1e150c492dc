/*
 * Looks up a single permission through the ABAC repository and maps it to a DTO. When the lookup
 * yields null, it returns an Error response with a not-found key instead.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

internal sealed class GetPermissionByIdQueryHandler(IAbacRepository abacRepository)
	: IRequestHandler<GetPermissionByIdQueryRequest, GetPermissionByIdQueryResponse>
{
	private IAbacRepository _abacRepository = abacRepository;

	public async Task<GetPermissionByIdQueryResponse> Handle(
		GetPermissionByIdQueryRequest request, 
		CancellationToken cancellationToken)
	{
		// Throws OperationCanceledException before the repository is touched if the caller has
		// already cancelled.
		cancellationToken.ThrowIfCancellationRequested();
		
		var permission = await _abacRepository.GetPermissionById(request.PermissionId, cancellationToken);
		
		// Permission is left unset on this path, so the response's Permission property remains
		// null.
		if (permission == null)
		{
			return new GetPermissionByIdQueryResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseKey = "REST_API_MSG_ABAC_PERMISSION_NOT_FOUND",
				ResponseMessage = "The permission could not be found"
			};
		}
		
		return new GetPermissionByIdQueryResponse
		{
			Result = HandlerResponse.ResultType.Success,
			ResponseKey = "REST_API_MSG_SUCCESS",
			ResponseMessage = "Successful request",
			Permission = permission.ToDto()
		};
	}
}
