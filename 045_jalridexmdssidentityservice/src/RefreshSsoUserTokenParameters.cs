using System.ComponentModel.DataAnnotations;

namespace jalridex.mdss.identity.service;

/// <inheritdoc />
[Serializable]
public sealed class RefreshSsoUserTokenParameters
{
    /// <summary>
    /// The access token for authenticating future requests.
    /// </summary>
    [Required(ErrorMessage = "AccessToken cannot be null")]
    [Display(Description = "token for authenticating future requests (valid for 1 hour)")]
    public required string AccessToken { get; set; }

    /// <summary>
    /// The previously issued token for refreshing the session.
    /// </summary>
    [Required(ErrorMessage = "RefreshToken cannot be null")]
    [Display(Description = "previously issued token for refreshing the session")]
    public required string RefreshToken { get; set; }
}
