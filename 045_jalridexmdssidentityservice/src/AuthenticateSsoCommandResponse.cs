/*
 * Carries the outcome of an SSO authentication: a result code and, once filled in, the user, the
 * access and refresh tokens and their expiry times.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

#region AuthenticateSsoCommand
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class AuthenticateSsoCommandResponse : Response
{
    public enum ResultType
    {
        /// <summary>
        /// Success indicator
        /// </summary>
        Success = 0,
        InvalidSsoProperties = 1,
        AnErrorHasOccurred = 99
    }

    public UserDto? User { get; set; }
    public string? SecurityToken { get; set; }
    public string? RefreshToken { get; set; }
    public DateTime? AccessTokenExpiryTime { get; set; }
    public DateTime? RefreshTokenExpiryTime { get; set; }
    /// <summary>
    /// Result is init-only, so it is fixed when the response is built. The user and token fields
    /// stay settable afterwards.
    /// </summary>
    public ResultType Result { get; init; }
}

#endregion
