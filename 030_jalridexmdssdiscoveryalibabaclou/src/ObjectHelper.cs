/*
 * Treats an object key as a folder when it ends with a slash, compared ordinally.
 */
using System;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal static class ObjectHelper
{
    public static bool IsFolder(this string key)
    {
        return key.EndsWith("/", StringComparison.Ordinal);
    }
}
