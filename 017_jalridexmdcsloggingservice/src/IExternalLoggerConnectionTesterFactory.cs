namespace jalridex.mdcs.logging.service;

/// <summary>
/// Picks the connection tester for an external logger's type.
/// </summary>
public interface IExternalLoggerConnectionTesterFactory
{
    IExternalLoggerConnectionTester CreateConnectionTester(ExternalLogger externalLogger);
}
