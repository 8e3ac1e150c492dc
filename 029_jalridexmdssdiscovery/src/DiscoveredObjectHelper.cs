/*
 * Extension checks on object sizes: an object counts as ignorable only when
 * ShouldIgnoreEmptyObjects is on and its size is exactly zero.
 */
namespace jalridex.mdss.discovery;

public static class DiscoveredObjectHelper
{
    public static bool ShouldIgnoreEmptyObject(this long size)
    {
        return EnvironmentVariable.ShouldIgnoreEmptyObjects && size == 0;
    }

    public static bool ShouldIgnoreEmptyObject(this ulong size)
    {
        return EnvironmentVariable.ShouldIgnoreEmptyObjects && size == 0;
    }
}
