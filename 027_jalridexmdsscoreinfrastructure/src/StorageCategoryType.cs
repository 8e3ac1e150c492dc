/*
 * Broad kind of storage: local, cloud or object.
 */
namespace jalridex.mdss.core.infrastructure;

public enum StorageCategoryType
{
    Local,
    Cloud,
    Object,
}
