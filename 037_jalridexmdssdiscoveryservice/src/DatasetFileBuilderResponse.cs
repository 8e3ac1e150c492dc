/*
 * Carries the skip decision, plus the skipped file entry and matched scan instance when skipping.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.discovery.service;

internal sealed class DatasetFileBuilderResponse : HandlerResponse
{
    public bool ShouldSkipFileScan { get; init; }

    public FileDto? FileDto { get; init; }

    public ScanInstanceDto? ScanInstance { get; internal set; }
}
