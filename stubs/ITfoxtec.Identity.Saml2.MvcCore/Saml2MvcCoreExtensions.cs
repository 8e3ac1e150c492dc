// Stands in for ITfoxtec.Identity.Saml2.MvcCore (not served by the registry): ToActionResult,
// ToGenericHttpRequestAsync and CreateSession, the members the identity service (045) calls.
using System.Collections.Specialized;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;

namespace ITfoxtec.Identity.Saml2.MvcCore;

public static class Saml2MvcCoreExtensions
{
    /// <summary>Sends the browser to the identity provider with the bound SAML request.</summary>
    public static IActionResult ToActionResult(this Saml2RedirectBinding binding) =>
        new RedirectResult(binding.RedirectLocation.OriginalString);

    /// <summary>Auto-submitting form that posts the bound SAML message.</summary>
    public static IActionResult ToActionResult(this Saml2PostBinding binding) =>
        new ContentResult { ContentType = "text/html", Content = binding.PostContent };

    /// <summary>Copies an ASP.NET Core request into the library's transport-neutral request.</summary>
    public static async Task<Http.HttpRequest> ToGenericHttpRequestAsync(this HttpRequest request, bool readBodyAsString = false)
    {
        var isPost = HttpMethods.IsPost(request.Method);
        string? body = null;
        if (readBodyAsString)
        {
            using var reader = new StreamReader(request.Body);
            body = await reader.ReadToEndAsync();
        }

        return new Http.HttpRequest
        {
            Method = request.Method,
            QueryString = request.QueryString.Value,
            Query = ToNameValueCollection(request.Query),
            Form = isPost && request.HasFormContentType ? ToNameValueCollection(await request.ReadFormAsync()) : null,
            Body = body,
            Binding = isPost ? new Saml2PostBinding() : new Saml2RedirectBinding()
        };
    }

    /// <summary>Signs the asserted identity in with the default sign-in scheme and returns the (transformed) principal.</summary>
    public static async Task<ClaimsPrincipal> CreateSession(this Saml2AuthnResponse response, HttpContext httpContext,
        TimeSpan? lifetime = null, bool isPersistent = false, Func<ClaimsPrincipal, ClaimsPrincipal>? transformation = null)
    {
        var principal = new ClaimsPrincipal(response.ClaimsIdentity);
        if (transformation is not null)
            principal = transformation(principal);
        var properties = new AuthenticationProperties { IsPersistent = isPersistent, ExpiresUtc = lifetime is { } l ? DateTimeOffset.UtcNow + l : null };
        await httpContext.SignInAsync(principal, properties);
        return principal;
    }

    private static NameValueCollection ToNameValueCollection(IEnumerable<KeyValuePair<string, StringValues>> items)
    {
        var collection = new NameValueCollection();
        foreach (var item in items)
            collection.Add(item.Key, item.Value.ToString());
        return collection;
    }
}
