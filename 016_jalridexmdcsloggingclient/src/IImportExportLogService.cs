using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Audit contract for configuration import and export. Both methods take the same options and
/// result types, so the method chosen is the only thing that marks the direction. A failed attempt
/// is still logged, and the outcome travels in the result argument.
/// </summary>
public interface IImportExportLogService
{
    /// <summary>
    /// Logs when a configuration import is requested
    /// </summary>
    /// <param name="options">Import options</param>
    /// <param name="user">User who requested the import</param>
    /// <param name="result">Import result</param>
    Task LogImportConfig(ImportExportOptions options, UserDto user, ImportExportLogResult result, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs when a configuration export is requested
    /// </summary>
    /// <param name="options">Export options</param>
    /// <param name="user">User who requested the export</param>
    /// <param name="result">Export result</param>
    Task LogExportConfig(ImportExportOptions options, UserDto user, ImportExportLogResult result, CancellationToken cancellationToken = default);
}
