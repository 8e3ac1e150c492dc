/*
 * Shapes the SSO configuration for REST responses by wrapping a SsoConfig. Every flat property
 * reads and writes straight through to the wrapped instance, so the DTO holds no values of its
 * own. ClientSecret and Scopes carry no DataMember attribute, unlike the other forwarded
 * properties.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IdentityModel;
using jalridex.mdcs.models;
using jalridex.mdss.singlesignon;

namespace jalridex.mdcs.api.gateway
{
    public sealed class SsoConfigDto : RestResponse
    {
        [DataMember]
        public bool IsEnabled
        {
            get => SsoConfig.IsEnabled;
            set => SsoConfig.IsEnabled = value;
        }

        [DataMember]
        public string ClientId
        {
            get => SsoConfig.ClientId;
            set => SsoConfig.ClientId = value;
        }

        [DataMember]
        public string BaseUrl
        {
            get => SsoConfig.BaseUrl;
            set => SsoConfig.BaseUrl = value;
        }

        [DataMember]
        public string Authority
        {
            get => SsoConfig.Authority;
            set => SsoConfig.Authority = value;
        }


        public string ClientSecret
        {
            get => SsoConfig.ClientSecret;
            set => SsoConfig.ClientSecret = value;
        }
        [DataMember]
        public SingleSignOnType SsoType
        {
            get => SsoConfig.SsoType;
            set => SsoConfig.SsoType = value;
        }

        [DataMember]
        public SingleSignOnProvider SsoProvider
        {
            get => SsoConfig.SsoProvider;
            set => SsoConfig.SsoProvider = value;
        }

        public IReadOnlyCollection<string> Scopes
        {
            get => SsoConfig.Scopes;
            set => SsoConfig.Scopes = value;
        }

        /// <summary>
        /// Replacing this instance discards any values set earlier through the forwarding
        /// properties, so an object initializer that assigns it must place it deliberately. A null
        /// here makes every forwarding property throw.
        /// </summary>
        public SsoConfig SsoConfig { get; set; } = new();
    }
}
