using Serilog;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Builds a tenant's logger: database, console and one sink per external logger.
/// </summary>
public interface ISerilogLoggerBuilder
{
    ILogger CreateSerilogLogger(IEnumerable<ExternalLogger> externalLoggerConnectionSettingsList);
}
