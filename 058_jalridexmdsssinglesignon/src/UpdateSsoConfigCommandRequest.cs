/*
 * Input for saving the SSO configuration. Client id, secret, authority and base URL are each
 * capped at 255 characters and required only when IsEnabled is true; authority and base URL must
 * be a URL or empty. Those two are normalized in their setters, so leading and trailing slashes
 * are gone as soon as a value is assigned or deserialized.
 */
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdss.singlesignon;

[DataContract]
public sealed class UpdateSsoConfigCommandRequest : IRequest<UpdateSsoConfigCommandResponse>
{
    [DataMember]
    [RequiredIfOtherFieldIsTrue(nameof(IsEnabled), ErrorMessage = $"The field {nameof(ClientId)} cannot be null or empty if " + nameof(IsEnabled) + " is true")]
    [MaxLength(255)]
    public string ClientId { get; set; }

    [DataMember]
    [RequiredIfOtherFieldIsTrue(nameof(IsEnabled), ErrorMessage = $"The field {nameof(ClientSecret)} cannot be null or empty if " + nameof(IsEnabled) + " is true")]
    [MaxLength(255)]
    public string ClientSecret { get; set; }

    private string _normalizedAuthority;
    [DataMember]
    [RequiredIfOtherFieldIsTrue(nameof(IsEnabled), ErrorMessage = $"The field {nameof(Authority)} cannot be null or empty if " + nameof(IsEnabled) + " is true")]
    [UrlOrEmptyString]
    [MaxLength(255)]
    public string Authority
    {
        get => _normalizedAuthority;
        // Because normalizing happens in the setter, validation sees the trimmed value; for
        // example, a value ending in a slash is checked and stored without it.
        set => _normalizedAuthority = NormalizedParameters.NormalizeParameterString(value);
    }

    private string _normalizedBaseUrl;
    [DataMember]
    [RequiredIfOtherFieldIsTrue(nameof(IsEnabled), ErrorMessage = $"The field {nameof(BaseUrl)} cannot be null or empty if " + nameof(IsEnabled) + " is true")]
    [UrlOrEmptyString]
    [MaxLength(255)]
    public string BaseUrl
    {
        get => _normalizedBaseUrl;
        set => _normalizedBaseUrl = NormalizedParameters.NormalizeParameterString(value);
    }

    [DataMember]
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Sent as an integer and checked against the enum's defined values.
    /// </summary>
    [DataMember]
    [EnumDataType(typeof(SingleSignOnType))]
    public int SsoType { get; set; }

    [DataMember]
    [EnumDataType(typeof(SingleSignOnProvider))]
    public int SsoProvider { get; set; }
}
