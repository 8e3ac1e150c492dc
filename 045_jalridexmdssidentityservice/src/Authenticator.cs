using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Authentication schemes of the identity service: its own JWT (cookie or bearer) by default, the SSO cookie that
/// the OIDC/SAML sign-in writes (tickets kept in the SID-aware store), and the OpenID Connect handler whose
/// per-tenant schemes the dynamic scheme provider adds.
/// </summary>
internal sealed class Authenticator(IServiceCollection services)
{
    public void AddAuthentication()
    {
        services.AddOptions<CookieAuthenticationOptions>(CookieAuthenticationDefaults.AuthenticationScheme)
            .Configure<ISidAwareCacheTicketStore>((o, store) => SsoCookieAuthenticator.SetCookieAuthOptions(o, store));

        services.AddAuthentication(o =>
            {
                o.DefaultScheme = AuthenticationConstants.DefaultAuthenticationScheme;
                o.DefaultSignInScheme = CookieAuthenticationDefaults.AuthenticationScheme;
            })
            .AddScheme<AuthenticationSchemeOptions, JwtAuthenticationHandler>(AuthenticationConstants.DefaultAuthenticationScheme, _ => { })
            .AddCookie()
            .AddOpenIdConnect();
    }
}
