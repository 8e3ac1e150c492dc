/*
 * Defines a query whose Execute takes only a cancellation token and returns a
 * GetSecurityChecklistInfoDto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IGetSecurityChecklistInfoQuery
    {
        Task<GetSecurityChecklistInfoDto> Execute(CancellationToken cancellationToken = default);
    }
}
