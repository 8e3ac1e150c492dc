/*
 * Kinds of change passed with a scan pool ID when a scan-pool refresh event is published.
 */
namespace jalridex.mdcs.scanning.service;

internal enum ScanPoolActionType
{
    Add,
    Delete,
    Update
}
