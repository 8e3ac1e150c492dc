/*
 * Defines a pipeline that handles an ImportSettingsCommandRequest and returns its response;
 * callers must pass a cancellation token.
 */
using MediatR;
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.import.data;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IImportSettingsPipeline
    {
        Task<ImportSettingsCommandResponse> Handle( ImportSettingsCommandRequest request, CancellationToken cancellationToken);
    }
}
