using System.Text.RegularExpressions;

namespace jalridex.mdcs.common;

/// <summary>
/// Validates MongoDB database names using the same rules MongoDB server enforces.
/// Based on MongoDB documentation:
/// - Windows: cannot contain /\. "$*&lt;&gt;:|?
/// - Unix: cannot contain /\."$
/// - Must not exceed 63 bytes
/// - Cannot be null or empty
/// </summary>
public static partial class MongoDbNameValidator
{
    private const int MaxDbNameBytes = 63;

    public static bool IsValidMongoDbName(string dbName)
    {
        // Whitespace-only names are rejected here, before any byte count.
        if (string.IsNullOrWhiteSpace(dbName))
            return false;

        // The limit is in UTF-8 bytes, not characters: 32 two-byte characters make 64 bytes and
        // fail.
        var byteCount = System.Text.Encoding.UTF8.GetByteCount(dbName);
        if (byteCount > MaxDbNameBytes)
            return false;

        // The character set is chosen by the platform the process runs on.
        if (RuntimeInfo.IsWindowsPlatform)
            return WindowsRegex().IsMatch(dbName);

        return UnixRegex().IsMatch(dbName);
    }

    /// <summary>
    /// Windows: reject /\. "$*&lt;&gt;:|? and null
    /// </summary>
    [GeneratedRegex(@"^[^/\\\. \""\$\*\<\>\:\|\?\x00]+$")]
    private static partial Regex WindowsRegex();

    /// <summary>
    /// Unix: reject / \ . " $ and null
    /// </summary>
    [GeneratedRegex(@"^[^/\\.\""\$\x00]+$")]
    private static partial Regex UnixRegex();
}
