/*
 * Box filter modes, implicitly numbered: ByPath is 0 and ByIds is 1.
 */
namespace jalridex.mdcs.api.gateway
{
    public enum BoxFilterType
    {
        ByPath,
        ByIds
    }
}
