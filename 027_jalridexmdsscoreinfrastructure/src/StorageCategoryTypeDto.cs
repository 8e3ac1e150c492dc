/*
 * Transfer counterpart of StorageCategoryType with identical values.
 */
namespace jalridex.mdss.core.infrastructure;

public enum StorageCategoryTypeDto
{ 
    Local, Cloud, Object 
}
