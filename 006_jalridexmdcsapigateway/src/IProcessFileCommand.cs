/*
 * Defines a file-processing command whose Execute takes only cancellation and returns a
 * ProcessFileDto.
 */
using MongoDB.Bson;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IProcessFileCommand
    {
        Task<ProcessFileDto> Execute(CancellationToken cancellationToken = default);
    }
}
