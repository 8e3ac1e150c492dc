/*
 * Result of starting a scan, holding the parsed result and the updated ScanRequest.
 */
using System;
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning;

[Serializable]
public sealed class InitiateScanCommandResponse : HandlerResponse
{
    public ScanInstanceRequestResult? InitScanResult { get; init; }
    /// <summary>
    /// ScanRequest has a setter, unlike InitScanResult; on success it carries the session cookie.
    /// </summary>
    public ScanRequest? ScanRequest { get; set; }
}
