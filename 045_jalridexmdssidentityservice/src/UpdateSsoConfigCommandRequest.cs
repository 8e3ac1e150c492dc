using System;
using System.ComponentModel.DataAnnotations;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Represents a request to update the SSO configuration
/// </summary>
[Serializable]
public sealed class UpdateSsoConfigCommandRequest : IRequest<UpdateSsoConfigCommandResponse>, IBlockDuringReEncryption
{
    /// <summary>
    /// Gets or sets the SSO ClientSecret
    /// </summary>   
    [RequiredOrEmptyIfOtherFieldIsTrue(nameof(IsEnabled), ErrorMessage = "The field ClientSecret cannot be null or empty if IsEnabled is true")]
    [MaxLength(255)]
    public required string ClientSecret { get; set; }
    
    /// <summary>
    /// Gets or sets the SSO ClientId
    /// </summary>   
    [RequiredOrEmptyIfOtherFieldIsTrue(nameof(IsEnabled), ErrorMessage = "The field ClientId cannot be null or empty if IsEnabled is true")]
    [MaxLength(255)]
    public required string ClientId { get; set; }

    /// <summary>
    /// These backing fields start as null-forgiven nulls. The getters return null until a value has
    /// been assigned through the normalizing setter.
    /// </summary>
    private string _normalizedAuthority = null!;

    /// <summary>
    /// Gets or sets the SSO Authority
    /// </summary>
    [RequiredIfOtherFieldIsTrue(nameof(IsEnabled), ErrorMessage = "The field Authority cannot be null or empty if IsEnabled is true")]
    [UrlOrEmptyString]
    [MaxLength(255)]
    public string Authority
    {
        get { return _normalizedAuthority; }
        // Every assignment passes through NormalizeParameterString. Validation attributes and
        // later checks therefore see the normalized value, not the raw input.
        set { _normalizedAuthority = NormalizedParameters.NormalizeParameterString(value); }
    }

    /// <summary>
    /// Normalized the same way as Authority.
    /// </summary>
    private string _normalizedBaseUrl = null!;

    /// <summary>
    /// Gets or sets the SSO BaseUrl
    /// </summary>
    [RequiredIfOtherFieldIsTrue(nameof(IsEnabled), ErrorMessage = "The field BaseUrl cannot be null or empty if IsEnabled is true")]
    [UrlOrEmptyString]
    [MaxLength(255)]
    public string BaseUrl
    {
        get { return _normalizedBaseUrl; }
        set { _normalizedBaseUrl = NormalizedParameters.NormalizeParameterString(value); }
    }

    /// <summary>
    /// Gets or sets the SSO IdentityProviderCertificate
    /// </summary>   
    [RequiredOrEmptyIfOtherFieldIsTrue(nameof(IsEnabled), ErrorMessage = "The field IdentityProviderCertificate cannot be null or empty if IsEnabled is true")]
    public required IdentityProviderCertificate IdentityProviderCertificate { get; set; }

    /// <summary>
    /// The issuer, login URL and logout URL are only required for SAML 2 when federation metadata
    /// cannot be read from the Authority; see ValidateSaml2.
    /// </summary>
    private string _normalizedIdentityProviderIssuer = null!;
   
    /// <summary>
    /// Gets or sets the SSO IdentityProviderIssuer
    /// </summary>
    [RequiredOrEmptyIfOtherFieldIsTrue(nameof(IsEnabled), ErrorMessage = "The field IdentityProviderIssuer cannot be null if IsEnabled is true")]
    [MaxLength(255)]
    public string IdentityProviderIssuer
    {
        get { return _normalizedIdentityProviderIssuer; }
        set { _normalizedIdentityProviderIssuer = NormalizedParameters.NormalizeParameterString(value); }
    }

    /// <summary>
    /// Normalized on assignment, like Authority.
    /// </summary>
    private string _normalizedIdentityProviderLoginUrl = null!;

    /// <summary>
    /// Gets or sets the SSO IdentityProviderLoginUrl
    /// </summary>
    [RequiredOrEmptyIfOtherFieldIsTrue(nameof(IsEnabled), ErrorMessage = "The field IdentityProviderLoginUrl cannot be null if IsEnabled is true")]
    [UrlOrEmptyString]
    [MaxLength(255)]
    public string IdentityProviderLoginUrl
    {
        get { return _normalizedIdentityProviderLoginUrl; }
        set { _normalizedIdentityProviderLoginUrl = NormalizedParameters.NormalizeParameterString(value); }
    }

    /// <summary>
    /// Normalized on assignment, like Authority.
    /// </summary>
    private string _normalizedIdentityProviderLogoutUrl = null!;
    
    /// <summary>
    /// Gets or sets the SSO IdentityProviderLogoutUrl
    /// </summary>
    [RequiredOrEmptyIfOtherFieldIsTrue(nameof(IsEnabled), ErrorMessage = "The field IdentityProviderLogoutUrl cannot be null if IsEnabled is true")]
    [UrlOrEmptyString]
    [MaxLength(255)]
    public string IdentityProviderLogoutUrl
    {
        get { return _normalizedIdentityProviderLogoutUrl; }
        set { _normalizedIdentityProviderLogoutUrl = NormalizedParameters.NormalizeParameterString(value); }
    }
    
    /// <summary>
    /// Gets or sets whether single sign-on is enabled or not
    /// </summary>
    [Required(ErrorMessage = "IsEnabled cannot be null")]
    public required bool IsEnabled { get; set; }

    /// <summary>
    /// Gets or sets the SSO SsoProvider <see cref="SingleSignOnProvider"/>
    /// </summary>
    [EnumDataType(typeof(SingleSignOnProvider))]
    [RequiredIfOtherFieldIsTrue(nameof(IsEnabled), ErrorMessage = "The field SingleSignOnProvider cannot be null or empty if IsEnabled is true")]
    public required int SsoProvider { get; set; }

    /// <summary>
    /// Gets or sets the SSO SsoType <see cref="SingleSignOnType"/>
    /// </summary>
    [EnumDataType(typeof(SingleSignOnType))]
    public required int SsoType { get; set; }
    
    /// <summary>
    /// Gets or sets the name for administrator role. It is used by identity service to map users groups to user roles. 
    /// </summary>
    [RequiredIfOtherFieldIsTrue(nameof(IsEnabled), ErrorMessage = "The field AdministratorRoleName cannot be null or empty if IsEnabled is true")]
    [MaxLength(63)]
    public required string AdministratorRoleName { get; set; }
    
    /// <summary>
    /// Gets or sets the name for read-only role. It is used by identity service to map users groups to user roles. 
    /// </summary>
    [RequiredIfOtherFieldIsTrue(nameof(IsEnabled), ErrorMessage = "The field ReadonlyRoleName cannot be null or empty if IsEnabled is true")]
    [MaxLength(63)]
    public required string ReadonlyRoleName { get; set; }
}
