/*
 * MediatR request for a settings export; its parameters pick which optional parts are included.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class ExportSettingsQueryRequest : IRequest<ExportSettingsQueryResponse>
    {
        internal ExportSettingsParameters ExportSettingsParameters { get; init; }
    }
}
