/*
 * Lists two scan instance kinds, with explicit int values so that 0 and 1 stay fixed if the
 * members are reordered.
 */
namespace jalridex.mdcs.scanning;

public enum ScanInstanceTypeDto: int
{
    MdCore = 0,
    MdCloud = 1
}
