/*
 * Base class that gives subclasses static helpers to trim raw string parameters and turn folder
 * paths into forward-slash form. Null or blank input yields an empty string instead of throwing.
 */
using jalridex.mdcs.common;
using System;
using System.IO;

namespace jalridex.mdss.storages;

public abstract class StringNormalizedParameters
{
    protected static string NormalizeParameterString(string? parameter)
    {
        if (!string.IsNullOrWhiteSpace(parameter))
        {
            // Whitespace is trimmed first, then NUL characters, so "\0abc\0 " becomes "\0abc\0"
            // and then "abc".
            return parameter.Trim().Trim('\0');
        }

        return string.Empty;
    }

    protected static string NormalizeFolderLocation(string? folderLocation, bool slashAtTheEnd = true)
    {
        string normalizedFolderLocation = NormalizeFolderPath(folderLocation);
        // For example, "a\b" with true gives "a/b/", and "a/b//" with false gives "a/b" because
        // TrimEnd drops every trailing slash; empty input gets no slash.
        if (slashAtTheEnd && !string.IsNullOrWhiteSpace(normalizedFolderLocation) && !normalizedFolderLocation.EndsWith('/'))
        {
            normalizedFolderLocation += "/";
        }

        if (!slashAtTheEnd && !string.IsNullOrWhiteSpace(normalizedFolderLocation) && normalizedFolderLocation.EndsWith('/'))
        {
            normalizedFolderLocation = normalizedFolderLocation.TrimEnd('/');
        }

        return normalizedFolderLocation;
    }

    protected static string NormalizePlatformSpecificFolderLocation(string? folderLocation)
    {
        return PathHelper.NormalizePathSeparator(folderLocation, Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
    }

    protected static string NormalizeFolderPath(string? folderPath)
    {
        if (!string.IsNullOrWhiteSpace(folderPath))
        {
            // For example, "/a\b\" becomes "a\b" and then "a/b", while a trailing '/' is kept.
            return folderPath
                .TrimStart('/')
                .Trim('\\')
                .Replace('\\', '/');
        }

        return string.Empty;
    }
}
