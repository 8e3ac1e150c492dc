/*
 * Returns the redirect binding for a SAML login. Success is the only result value defined.
 */
using ITfoxtec.Identity.Saml2;
using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

#region LoginSamlUserCommand

[Serializable]
public sealed class LoginSamlUserCommandResponse : Response
{
    public enum ResultType
    {
        Success = 0
    }

    public Saml2RedirectBinding RedirectBinding { get; set; }

    public ResultType Result { get; init; }
}
#endregion
