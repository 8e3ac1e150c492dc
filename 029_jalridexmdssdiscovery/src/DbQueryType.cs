/*
 * Two query kinds with fixed values 0 and 1.
 */
namespace jalridex.mdss.discovery;

public enum DbQueryType
{
    GetById = 0,
    EnumerateAll = 1
}
