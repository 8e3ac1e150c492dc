using System.Reflection;

namespace jalridex.mdcs.common;

public static class Extensions
{
    public static string GetServiceName(this Assembly assembly) =>
        assembly.GetName().Name ?? AppDomain.CurrentDomain.FriendlyName;
}
