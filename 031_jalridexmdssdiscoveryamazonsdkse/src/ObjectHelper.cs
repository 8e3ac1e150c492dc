/*
 * Treats a key as a folder when it ends in a slash, comparing ordinally.
 */
using System;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal static class ObjectHelper
{
    public static bool IsFolder(string key)
    {
        return key.EndsWith("/", StringComparison.Ordinal);
    }
}
