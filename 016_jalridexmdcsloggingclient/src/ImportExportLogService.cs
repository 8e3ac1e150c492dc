/*
 * Records configuration imports and exports. Both methods build an ImportExportLog from the same
 * options, user and result, and they differ only in the fixed ImportExportAction.
 */
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

public sealed class ImportExportLogService(
    IEventBusFactory eventBusFactory,
    IEventBusTenantProvider eventBusTenantProvider) : LogService(eventBusFactory, eventBusTenantProvider), IImportExportLogService
{
    /// <inheritdoc />
    public async Task LogImportConfig(ImportExportOptions options, UserDto user, ImportExportLogResult result, CancellationToken cancellationToken = default)
    {
        // The result comes from the caller, so a failed import is logged through this same method
        // with a different result value.
        await PublishAddLogEvent(ImportExportLog.CreateLog(ImportExportAction.Import, options, user, result), cancellationToken);
    }

    /// <inheritdoc />
    public async Task LogExportConfig(ImportExportOptions options, UserDto user, ImportExportLogResult result, CancellationToken cancellationToken = default)
    {
        // Export passes ImportExportAction.Export with the same inputs as the import method above.
        await PublishAddLogEvent(ImportExportLog.CreateLog(ImportExportAction.Export, options, user, result), cancellationToken);
    }
}
