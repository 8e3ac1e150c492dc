/*
 * Exposes a source-generated regex matching one or more whitespace characters directly followed by
 * a forward slash.
 */
using System.Text.RegularExpressions;

namespace jalridex.mdcs.common;

/// <summary>Cached regex instances.</summary>
public static partial class RegexHelper
{
    [GeneratedRegex(@"\s+/")]
    private static partial Regex SpaceBeforePathSeparatorRegex();

    public static Regex SpaceBeforePathSeparator() => SpaceBeforePathSeparatorRegex();
}
