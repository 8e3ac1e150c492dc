/*
 * Configures SSO cookie authentication and supplies the event handler that shapes its responses.
 * SetCookieAuthOptions forces secure, strict same-site, HTTP-only cookies, takes the expiry from
 * the environment, registers CookieAuthValidator by type and keeps tickets in the given session
 * store. The handler stamps the issue time at sign-in, answers challenges with status codes
 * instead of redirects, and deletes a fixed set of cookies on login challenge and sign-out.
 */
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;

namespace jalridex.mdss.identity.service;
internal abstract class SsoCookieAuthenticator
{
    public static void  SetCookieAuthOptions(CookieAuthenticationOptions o, ISidAwareCacheTicketStore sidAwareCacheTicketStore)
    {
        o.Cookie.SecurePolicy = CookieSecurePolicy.Always;
        o.Cookie.SameSite = SameSiteMode.Strict;
        o.Cookie.HttpOnly = true;

        o.LoginPath = "/login";

        // TokenExpiryHours is read as hours, so a value of 8 gives an eight-hour cookie lifetime.
        o.ExpireTimeSpan = TimeSpan.FromHours(EnvironmentVariable.TokenExpiryHours);

        // events, to configure redirect events
        // we are configuring https status code responses
        var eventHandler = typeof(CookieAuthValidator);
        // Setting EventsType makes ASP.NET Core resolve the handler from the request's services,
        // so CookieAuthValidator must be registered there.
        o.EventsType = eventHandler;

        o.SessionStore = sidAwareCacheTicketStore;
    }

    public sealed class CookieAuthValidator : CookieAuthenticationEvents
    {
        private const string CookieIssuedTicks = "cookieIssuedTicks";
        private const string TokenPrefix = ".Token";

        public override async Task SigningIn(CookieSigningInContext context)
        {
            // The ".Token." prefix stores the current UTC ticks as an authentication token,
            // readable later with GetTokenValue("cookieIssuedTicks").
            context.Properties.SetString(TokenPrefix + "." + CookieIssuedTicks, DateTimeOffset.UtcNow.Ticks.ToString());
            await base.SigningIn(context);
        }

        public override Task RedirectToLogin(RedirectContext<CookieAuthenticationOptions> context)
        {
            ClearAuthCookies(context);
            // Returns 401 to the caller instead of redirecting to LoginPath, after the auth
            // cookies are cleared.
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return Task.CompletedTask;
        }

        public override Task RedirectToAccessDenied(RedirectContext<CookieAuthenticationOptions> context)
        {
            // Access denied answers 403 without clearing cookies, since the user stays signed in.
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            return Task.CompletedTask;
        }

        public override Task SigningOut(CookieSigningOutContext context)
        {
            ClearAuthCookies(context);
            return Task.CompletedTask;
        }

        private static void ClearAuthCookies(BaseContext<CookieAuthenticationOptions> context)
        {
            // Delete all cookies. Set in place with new names. @see https://stackoverflow.com/questions/64501622/net-core-multiple-cookie-authentication-schemes-not-working
            context.Response.Cookies.Delete(".AspNetCore.saml2");

            context.Response.Cookies.Delete(".AspNetCore.Cookies");
            context.Response.Cookies.Delete("access_token");
            context.Response.Cookies.Delete("role");
            context.Response.Cookies.Delete("user_name");
            context.Response.Cookies.Delete("user_email");
            context.Response.Cookies.Delete("full_name");
            context.Response.Cookies.Delete("authenticationType");

            context.Response.Cookies.Delete("accessToken");
            context.Response.Cookies.Delete("refreshToken");
        }
    }
}
