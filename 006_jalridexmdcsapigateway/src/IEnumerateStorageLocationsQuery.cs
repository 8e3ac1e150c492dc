/*
 * Defines a query whose Execute takes no input besides cancellation and returns an
 * EnumerateStorageLocationsDto, so anything it needs comes from its construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdcs.storages;

namespace jalridex.mdcs.api.gateway
{
    public interface IEnumerateStorageLocationsQuery
    {
        Task<EnumerateStorageLocationsDto> Execute(CancellationToken cancellationToken = default);
    }
}
