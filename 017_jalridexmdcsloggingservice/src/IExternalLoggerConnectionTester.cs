using System.Text.Json;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Sends a test message with the given settings; false when it could not be delivered.
/// </summary>
public interface IExternalLoggerConnectionTester : IDisposable
{
    Task<bool> TestConnection(JsonDocument externalLoggerConnectionSettings, CancellationToken cancellationToken = default);
}
