/*
 * Defines a query whose Execute takes only a cancellation token and returns an
 * EnumerateScanSchedulesDto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IEnumerateScanSchedulesQuery
    {
        Task<EnumerateScanSchedulesDto> Execute(CancellationToken cancellationToken = default);
    }
}
