/*
 * String helpers for files and paths: extension without the dot, name checks, separator rewriting,
 * prefixing, and removal of a leading sub-path. The separator in the output is always the one
 * passed in, whatever the host uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace jalridex.mdcs.common;

public static class PathHelper
{
    private const int NotFoundIndex = -1;

    public static string GetExtensionWithoutDot(this string filePath)
    {
        try
        {
            var fileExtension = System.IO.Path.GetExtension(filePath);
            
            if (string.IsNullOrWhiteSpace(fileExtension))
            {
                return string.Empty;
            }

            // For "a/b.tar.gz", GetExtension gives ".gz", so this returns "gz".
            return fileExtension.StartsWith(".") ? fileExtension[1..] : fileExtension;
        }
        catch (ArgumentException e)
        {
            ServiceLogger.LogException(LoggerName.CommonLibrary, $"Failed to retrieve file extension for file {filePath}", e);
            return string.Empty;
        }
    }

    public static bool IsFileNameValid(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return false;
        }
        // The Windows set is joined with the host's set, so a name that would pass on Linux is
        // still rejected: "a:b.txt" is invalid everywhere.
        var invalidCharsOnBothSystems = InvalidCharsOnWindowsButNotOnLinux.Concat(Path.GetInvalidFileNameChars()).Distinct();
        var isValid = !fileName.Any(c => invalidCharsOnBothSystems.Contains(c));
        return isValid;
    }
    public static bool IsObjectNameValid(string objectName) => IsFileNameValid(objectName);

    /// <summary>
    /// Writes every '/' and '\' of the path as the given separator; a null path gives "".
    /// </summary>
    public static string NormalizePathSeparator(string? path, char pathSeparator) => pathSeparator switch
    {
        '/' => (path ?? string.Empty).Replace('\\', '/'),
        '\\' => (path ?? string.Empty).Replace('/', '\\'),
        _ => throw new ArgumentOutOfRangeException(nameof(pathSeparator))
    };

    private static IEnumerable<char> InvalidCharsOnWindowsButNotOnLinux =>  new[] { '|', '\\', '"', '/', '?', ':', '>', '<', '*' };

    public static string PrefixPath(this string prefix, string path, char pathSeparator = '/')
    {
        if(string.IsNullOrWhiteSpace(path))
        {
            path = string.Empty;
        }
        if(string.IsNullOrWhiteSpace(prefix))
        {
            return path;
        }

        // The prefix check ignores case, so "Data/x" with prefix "data" is kept as it is.
        // Otherwise Path.Join inserts the host separator, and the switch below rewrites it: "root"
        // and "a\b.txt" give "root/a/b.txt".
        var prefixedPath = path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
            ? path : Path.Join(prefix, path);

        // ensure path separator at the end, depending whether this the current environment is Windows or Linux
        // replace the separator in the path with the one specified as argument - overwrite the path- it will used and returned below
        return pathSeparator switch 
        {
            '/' => prefixedPath.Replace('\\', '/'),
            '\\' => prefixedPath.Replace('/', '\\'),
            _ => throw new ArgumentOutOfRangeException(nameof(pathSeparator))
        };
    }

    public static string RemoveSubPath(string path, string subPath)
    {
        if (string.IsNullOrWhiteSpace(subPath))
        {
            return TrimSlashesFromStart(path);
        }
        
        // The match is ordinal and case-sensitive, and it may sit anywhere in the path: everything
        // up to and including the first occurrence is dropped, so "/base/dir/f" with "base" gives
        // "dir/f".
        var index = path.IndexOf(subPath, StringComparison.Ordinal);
        if (index != NotFoundIndex)
        {
            return TrimSlashesFromStart(path.Remove(0, index + subPath.Length));
        }

        return TrimSlashesFromStart(path);
    }
        
    /// <summary>
    /// Every leading '/' and '\' is removed, not just one.
    /// </summary>
    private static string TrimSlashesFromStart(string path) => path.TrimStart('/', '\\');
}
