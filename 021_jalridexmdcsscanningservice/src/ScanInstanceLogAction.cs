/*
 * Scan-instance actions recorded by the log service: add, update, delete and import.
 */
namespace jalridex.mdcs.scanning.service;

internal enum ScanInstanceLogAction
{
    Add,
    Update,
    Delete,
    Import
}
