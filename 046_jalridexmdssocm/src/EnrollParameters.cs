/*
 * Enrollment input with validation attributes. The ServerApi setter strips leading and trailing
 * slashes, so "host/api/" is stored and validated as "host/api", while null stays null and fails
 * Required.
 */
using System.ComponentModel.DataAnnotations;

namespace jalridex.mdss.ocm;

[Serializable]
public sealed class EnrollParameters : StringNormalizedParameters
{
    private string? _normalizedUrl;

    [Required(ErrorMessage = "Url can not be null")]
    [Url(ErrorMessage = "Please provide a valid url")]
    public string? ServerApi
    {
        get => _normalizedUrl;
        set => _normalizedUrl = value is null ? null : NormalizeUrl(value);
    }

    [Required(ErrorMessage = "RegCode can not be null")]
    public string? RegCode { get; set; }
}
