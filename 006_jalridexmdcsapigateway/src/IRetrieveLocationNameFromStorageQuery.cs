/*
 * Defines a query whose Execute takes only a cancellation token and returns a
 * GetStorageLocationNameDto.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdcs.storages;

namespace jalridex.mdcs.api.gateway
{
    public interface IRetrieveLocationNameFromStorageQuery
    {
        Task<GetStorageLocationNameDto> Execute(CancellationToken cancellationToken = default);
    }
}
