/*
 * Small helpers: a service name taken from an assembly, falling back to the app domain's name, and
 * a string exposed as a UTF-8 memory stream.
 */
using System.Reflection;

namespace jalridex.mdcs.common;

public static class Extensions
{
    public static string GetServiceName(this Assembly assembly) =>
        assembly.GetName().Name ?? AppDomain.CurrentDomain.FriendlyName;

    public static Stream ToStream(this string value) => new MemoryStream(System.Text.Encoding.UTF8.GetBytes(value));
}
