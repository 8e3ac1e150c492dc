/*
 * Regex patterns for header names, one or more token characters, and header values, printable
 * bytes with the empty string allowed.
 */
namespace jalridex.mdss.core.infrastructure;

public static class RegexConstants
{
    public const string ValidHeaderName = @"^[!#$%&'*+\-.^_`|~0-9a-zA-Z]+$";
    public const string ValidHeaderValue = @"^[\x20-\x7E\x80-\xFF]*$";
}
