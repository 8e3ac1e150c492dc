/*
 * A data-annotation rule for properties: it accepts null, an empty string, or an absolute URL
 * whose scheme is http or https.
 */
using System.ComponentModel.DataAnnotations;

namespace jalridex.mdss.singlesignon;

/// <summary>
/// Null or empty, or an absolute http(s) URL.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class UrlOrEmptyStringAttribute : ValidationAttribute
{
    /// <summary>
    /// {0} is filled with the property's display name when the error message is formatted.
    /// </summary>
    public UrlOrEmptyStringAttribute() : base("The field {0} must be a valid http or https URL")
    {
    }

    public override bool IsValid(object? value) =>
        value is null ||
        value is string s && (s.Length == 0 || Uri.TryCreate(s, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps));
}
