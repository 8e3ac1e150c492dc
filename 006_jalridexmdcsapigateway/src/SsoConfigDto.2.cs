using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     Sso config dto.
/// </summary>
[DataContract]
public sealed class SsoConfigDto : RestResponse
{
    #region Init properties

    /// <summary>
    /// Internal and not a data member: the full model stays on the server, and only the flattened
    /// public fields below are serialized.
    /// </summary>
    internal SsoConfig SsoConfig
    {
        get;
        init;
    } = null!;

    #endregion

    #region Auto properties

    /// <summary>
    ///     Default client id.
    /// </summary>
    [DataMember]
    public string ClientId
    {
        // The null-forgiving initializer only quiets nullability checks; the value stays null
        // until it is set.
        get;
        set;
    } = null!;

    /// <summary>
    ///     Default base url.
    /// </summary>
    [DataMember]
    public string Authority
    {
        get;
        set;
    } = null!;

    /// <summary>
    ///     Base url.
    /// </summary>
    [DataMember]
    public string BaseUrl
    {
        get;
        set;
    } = null!;

    /// <summary>
    ///     Sso is enabled.
    /// </summary>
    [DataMember]
    public bool IsEnabled
    {
        get;
        set;
    }

    /// <summary>
    ///     Single sign on type.
    /// </summary>
    [DataMember]
    public SingleSignOnTypeDto SsoType
    {
        get;
        set;
    }

    /// <summary>
    ///     Single sign on provider.
    /// </summary>
    [DataMember]
    public SingleSignOnProviderDto SsoProvider
    {
        get;
        set;
    }

    #endregion
}
