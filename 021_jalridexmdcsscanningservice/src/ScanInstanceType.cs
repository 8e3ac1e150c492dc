/*
 * Distinguishes the two kinds of scan instance; the scan-pool repository also uses it as the pool
 * type.
 */
namespace jalridex.mdcs.scanning.service;

internal enum ScanInstanceType
{
    MdCore,
    MdCloud
}
