/*
 * Result of consuming a SAML response. On success it holds the processed authentication response,
 * with the added claims, and the checked return URL.
 */
using ITfoxtec.Identity.Saml2;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

#region ConsumeSamlAssertionsCommand

[Serializable]
public sealed class ConsumeSamlAssertionsCommandResponse : Response
{
    public enum ResultType
    {
        Success = 0,
        AnErrorHasOccurred = 99
    }

    /// <summary>
    /// Left unset on every error result.
    /// </summary>
    public Saml2AuthnResponse AuthResponse { get; set; }
    
    public string ReturnUrl { get; set; }
    
    public ResultType Result { get; init; }
}

#endregion
