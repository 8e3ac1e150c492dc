/*
 * Single sign-on protocol: OpenID Connect or SAML 2.0.
 */
namespace jalridex.mdss.core.infrastructure;

public enum SingleSignOnType
{
    OpenIdConnect,
    Saml2,
}
