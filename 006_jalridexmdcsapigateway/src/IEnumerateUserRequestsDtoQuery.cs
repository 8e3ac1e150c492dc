/*
 * Defines a query that returns the same EnumerateUsersDto shape as the active-users query, taking
 * only cancellation.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IEnumerateUserRequestsDtoQuery
    {
        Task<EnumerateUsersDto> Execute(CancellationToken cancellationToken = default);
    }
}
