/*
 * Static helpers that derived parameter types use to clean user-supplied strings and to rewrite
 * paths into forward-slash form without a leading slash.
 */
using System;

namespace jalridex.mdcs.api.gateway
{
    public abstract class StringNormalizedParameters
    {
        /// <summary>
        /// Trims whitespace first, then null characters. For example, " a\0" becomes "a", but "\0
        /// a" keeps its space and becomes " a". Null or empty input is returned as is.
        /// </summary>
        protected static string NormalizeParameterString(string? parameter)
        {
            if (!String.IsNullOrEmpty(parameter))
            {
                return parameter.Trim().Trim('\0');
            }

            return parameter;
        }

        /// <summary>
        /// Appends a slash to any non-empty result. For example, "\docs\x" becomes "docs/x/", while
        /// an empty string stays empty.
        /// </summary>
        protected static string NormalizeFolderLocation(string folderLocation)
        {
            string normalizeFolderPath = NormalizeFolderPath(folderLocation);
            if (!string.IsNullOrEmpty(normalizeFolderPath) && !normalizeFolderPath.EndsWith("/", StringComparison.Ordinal))
            {
                normalizeFolderPath += "/";
            }

            return normalizeFolderPath;
        }

        /// <summary>
        /// Removes only leading forward slashes, so a trailing "/" survives. Backslashes are
        /// trimmed from both ends before the rest are converted.
        /// </summary>
        protected static string NormalizeFolderPath(string folderPath)
        {
            return folderPath.TrimStart('/').Trim('\\').Replace('\\', '/');
        }

        /// <summary>
        /// Unlike NormalizeFolderPath, this also strips trailing forward slashes.
        /// </summary>
        protected static string NormalizeFilePath(string filePath)
        {
            return filePath.Trim('/').Trim('\\').Replace('\\', '/');
        }
    }
}
