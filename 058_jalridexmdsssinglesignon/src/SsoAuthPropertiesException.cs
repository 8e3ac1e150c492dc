/*
 * Signals a missing or unusable SSO claim; the authentication handler reports it as
 * InvalidSsoProperties.
 */
namespace jalridex.mdss.singlesignon;

internal sealed class SsoAuthPropertiesException : SsoException
{
    public SsoAuthPropertiesException(string message) : base(message)
    {
    }
}
