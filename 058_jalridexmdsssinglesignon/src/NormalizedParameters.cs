/*
 * Trims slashes and backslashes, then NUL characters, from both ends; null or empty is returned
 * unchanged.
 */
namespace jalridex.mdss.singlesignon;

internal static class NormalizedParameters
{
    public static string NormalizeParameterString(string parameter)
    {
        return string.IsNullOrEmpty(parameter) ? parameter : parameter.Trim('/', '\\').Trim('\0');
    }
}
