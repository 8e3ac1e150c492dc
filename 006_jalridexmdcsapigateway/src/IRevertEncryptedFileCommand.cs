/*
 * Defines a command whose Execute takes only cancellation and returns a
 * RevertEncryptedFileStartDto.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IRevertEncryptedFileCommand
    {
        Task<RevertEncryptedFileStartDto> Execute(CancellationToken cancellationToken = default);
    }
}
