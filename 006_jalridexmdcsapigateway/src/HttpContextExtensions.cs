/*
 * Resolves a user identifier string from the request's claims. The AuthProvider claim is read from
 * the first identity, falling back to the last. Provider "99" takes the nameidentifier claim. Any
 * other provider, or a "99" user without that claim, is parsed as a SingleSignOnProvider, which
 * picks the claim to read. Each missing piece throws instead of returning null.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class HttpContextExtensions
    {
        internal static string GetUserIdentifier(this HttpContext httpContext)
        {
            if(httpContext == null) throw new ArgumentNullException(nameof(httpContext));

            var identity = httpContext.User.Identities.FirstOrDefault();
            // When the principal has only one identity, this is the same object as identity.
            var openIdConnect = httpContext.User.Identities.LastOrDefault();

            if(identity == null || openIdConnect == null) throw new Exception("Unable to retrieve claims principal from context");
        
            var provider = string.Empty;
            if (identity.HasClaim(o => o.Type == "AuthProvider"))
            {
                provider = identity.FindFirst(o => o.Type == "AuthProvider")?.Value;
            }
            else if (openIdConnect.HasClaim(o => o.Type == "AuthProvider"))
            {
                provider = openIdConnect.FindFirst(o => o.Type == "AuthProvider")?.Value;
            }
            // Neither identity carrying an AuthProvider claim ends here with an exception.
            if (string.IsNullOrWhiteSpace(provider)) 
                throw new Exception("Unable to identify the user");


            var userIdentifier = string.Empty;
            if (provider == "99"/*LOCAL_USER*/)
            {
                userIdentifier = identity.Claims.FirstOrDefault(o => o.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value;
            }

            if (string.IsNullOrWhiteSpace(userIdentifier))
            {
                // Parsing ignores case and throws if the string is not a defined name or a number.
                var authProvider = Enum.Parse<SingleSignOnProvider>(provider, true);
                switch (authProvider)
                {
                    case SingleSignOnProvider.Azure:
                        // Only the first identity is searched for the user id claim, even when
                        // AuthProvider came from the last one.
                        userIdentifier = identity.Claims.FirstOrDefault(o => o.Type == "http://schemas.microsoft.com/identity/claims/objectidentifier")?.Value;
                        break;
                    case SingleSignOnProvider.Okta:
                    case SingleSignOnProvider.Auth0:
                        userIdentifier = identity.Claims.FirstOrDefault(o => o.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(provider));
                }   
            }

            if (userIdentifier == null) throw new Exception("Unable to retrieve userIdentifier from context");
            return userIdentifier;   
        }
    }
}
