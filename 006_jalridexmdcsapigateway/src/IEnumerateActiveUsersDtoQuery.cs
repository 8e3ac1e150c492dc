/*
 * Defines a query whose Execute takes only a cancellation token and returns an EnumerateUsersDto.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    public interface IEnumerateActiveUsersDtoQuery
    {
        Task<EnumerateUsersDto> Execute(CancellationToken cancellationToken = default);
    }
}
