/*
 * Query naming, through an init-only id, the storage whose script is wanted.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway
{
    sealed class GetTerraformScriptQueryRequest : IRequest<GetTerraformScriptQueryResponse>
    {
        public string StorageId { get; init; }
    }
}
