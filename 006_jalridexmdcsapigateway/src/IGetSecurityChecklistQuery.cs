/*
 * Defines a query whose Execute takes only cancellation and returns a GetSecurityChecklistDto.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    public interface IGetSecurityChecklistQuery
    {
        Task<GetSecurityChecklistDto> Execute(CancellationToken cancellationToken = default);
    }
}
