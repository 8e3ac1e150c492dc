// Stands in for an SSO identity provider (SAML 2.0), which can't be had here. It publishes its metadata where the
// identity service (045) reads it, and answers every sign-in request at once, for the user SAML_IDP_USER
// (default sso.user@example.com), with a signed response posted back to the service's assertion consumer
// (/callback/saml under the requesting service's issuer when the request names none).
// Usage: dotnet run --project stubs/SamlIdp -- [port]   (default 8014, on 127.0.0.1)
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.MvcCore;
using ITfoxtec.Identity.Saml2.Schemas;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;
using Microsoft.IdentityModel.Tokens.Saml2;

namespace SamlIdp;

public static class Program
{
    public static Task Main(string[] args) => Build(args.Length > 0 ? int.Parse(args[0]) : 8014).RunAsync();

    public static WebApplication Build(int port)
    {
        var baseUrl = $"http://127.0.0.1:{port}";
        // The signing key and its self-signed certificate are made anew on each Build, so metadata
        // read from an earlier start no longer matches this instance's signatures; a real identity
        // provider keeps its signing certificate across restarts.
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=saml-idp-stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var certificate = X509CertificateLoader.LoadPkcs12(
            request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)).Export(X509ContentType.Pfx), null);
        var config = new Saml2Configuration { Issuer = baseUrl, SigningCertificate = certificate };
        var user = Environment.GetEnvironmentVariable("SAML_IDP_USER") ?? "sso.user@example.com";

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(baseUrl);
        var app = builder.Build();
        app.MapGet("/FederationMetadata/2007-06/FederationMetadata.xml", () =>
        {
            var descriptor = new EntityDescriptor(config)
            {
                ValidUntil = 365,
                IdPSsoDescriptor = new IdPSsoDescriptor
                {
                    SigningCertificates = [certificate],
                    SingleSignOnServices = [new SingleSignOnService { Binding = ProtocolBindings.HttpRedirect, Location = new Uri(baseUrl + "/saml/sso") }],
                    NameIDFormats = [NameIdentifierFormats.Persistent]
                }
            };
            return Results.Content(new Saml2Metadata(descriptor).CreateMetadata().ToXml(), "application/xml");
        });
        app.MapGet("/saml/sso", async (HttpRequest httpRequest) =>
        {
            var binding = new Saml2RedirectBinding();
            var authnRequest = new Saml2AuthnRequest(config);
            binding.Unbind(await httpRequest.ToGenericHttpRequestAsync(), authnRequest);
            var consumer = authnRequest.AssertionConsumerServiceUrl ?? new Uri(authnRequest.Issuer.TrimEnd('/') + "/callback/saml");
            var response = new Saml2AuthnResponse(config)
            {
                InResponseTo = authnRequest.Id,
                Status = Saml2StatusCodes.Success,
                Destination = consumer,
                NameId = new Saml2NameIdentifier(user, NameIdentifierFormats.Persistent),
                ClaimsIdentity = new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, user), new Claim(ClaimTypes.Email, user), new Claim(ClaimTypes.Name, user)])
            };
            response.CreateSecurityToken(authnRequest.Issuer, subjectConfirmationLifetime: 5, issuedTokenLifetime: 60);
            return Results.Content(new Saml2PostBinding { RelayState = binding.RelayState }.Bind(response).PostContent, "text/html");
        });
        return app;
    }
}
