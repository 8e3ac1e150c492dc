/*
 * Result of a settings export, holding the assembled ImportExportSettings.
 */
using jalridex.mdcs.import.data;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class ExportSettingsQueryResponse
    {
        internal ImportExportSettings ImportExportSettings { get; init; }
    }
}
