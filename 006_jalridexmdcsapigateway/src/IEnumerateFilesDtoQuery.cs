/*
 * Defines a query whose Execute takes only a cancellation token and returns an EnumerateFilesDto;
 * File here refers to the models type.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.api.gateway
{
    public interface IEnumerateFilesDtoQuery
    {
        Task<EnumerateFilesDto> Execute(CancellationToken cancellationToken = default);
    }
}
