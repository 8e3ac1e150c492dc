namespace jalridex.mdcs.discovery.service;

/// <summary>
/// Values of DISCOVERY_SERVICE_SMB_RTP_PROCESS_HANDLING: where real-time SMB files are processed.
/// </summary>
public enum SmbRtpProcessingHandlingStrategy
{
    ProcessFileOnDiscoveryService,
    ProcessFileOnSmbService,
    ProcessAllFilesDroppedOnShare
}
