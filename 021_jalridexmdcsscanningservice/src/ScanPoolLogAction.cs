/*
 * Scan-pool actions recorded by the log service, matching the scan-instance log actions.
 */
namespace jalridex.mdcs.scanning.service;

internal enum ScanPoolLogAction
{
    Add,
    Update,
    Delete,
    Import
}
