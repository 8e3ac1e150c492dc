/*
 * Two filter modes, ByName (0) and ById (1), with implicit values.
 */
namespace jalridex.mdss.storages;

public enum FilterType
{
    ByName,
    ById
}
