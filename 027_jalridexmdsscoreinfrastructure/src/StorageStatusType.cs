/*
 * Connectivity test state of a storage, starting at NotTested.
 */
namespace jalridex.mdss.core.infrastructure;

public enum StorageStatusType
{
    NotTested, 
    Testing,
    Operational,
    Error,
}
