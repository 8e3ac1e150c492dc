/*
 * Holds the scanning context and download details for one pipeline run, both required.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning.service;

public sealed class InitiateScanCommandPipelineRequest
{
  public required ScanningData ScanningData { get; init; }

  public required DownloadObjectInformation DownloadObjectInformation { get; init; }
}
