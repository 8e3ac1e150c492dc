/*
 * Decides, as an awaited true or false, whether a given object counts as processed within a scan.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.discovery.service;

internal interface IFileProcessedValidationService
{
    public Task<bool> ValidateFileProcessed(ScanDto scan, ObjectInformation objectInformation, CancellationToken cancellationToken);
}
