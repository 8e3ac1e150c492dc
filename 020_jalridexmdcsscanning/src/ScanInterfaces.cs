/*
 * Contracts for talking to a scan server. The factory builds an IScan for one request, which
 * uploads the file and then fetches its report with the returned InitScanResult. Alongside are a
 * liveness probe per base URL, a trial scan, and an engine listing for a configured server.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.scanning;

/// <summary>
/// One file sent to a scan server: upload first, then poll for the finished report.
/// </summary>
public interface IScan
{
    Task<InitScanResult> InitiateScan(CancellationToken cancellationToken);

    /// <summary>
    /// Needs the result of InitiateScan, since that result is what identifies the upload to the
    /// server.
    /// </summary>
    Task<CoreScanResultRest> GetScanResult(InitScanResult initScanResult, CancellationToken cancellationToken);
}

public interface IScanFactory
{
    IScan GetScan(ScanRequest scanRequest, ScanSettings scanSettings, ProgressHandler progressHandler);
}

public interface ICoreTest
{
    Task<bool> IsAliveAsync();

    /// <summary>
    /// Read after IsAliveAsync to learn why the probe failed.
    /// </summary>
    Exception Exception { get; }
}

public interface ICoreTestScan
{
    Task<bool> TestScanAsync(ScanRequest scanRequest, ScanSettings scanSettings, ProgressHandler progressHandler, CancellationToken cancellationToken = default);
}

public interface ICoreTestFactory
{
    ICoreTest Create(string baseUrl);

    ICoreTestScan CreateScanTest();
}

public interface ICoreEnginesService
{
    Task<IEnumerable<CoreEnginesRest>> GetEnginesFromMetaDefenderCore(MetaDefenderCore metaDefenderCore, string? sessionCookie = null, CancellationToken cancellationToken = default);
}
