/*
 * Holds single sign-on settings: provider and type, client credentials, identity-provider details,
 * login and logout addresses, and the role names for administrators and read-only users. Unlike
 * the init-only DTOs here, its properties stay settable after construction.
 */
using System;

namespace jalridex.mdss.core.infrastructure
{
    [Serializable]
    public class SsoConfigDto
    {
        /// <summary>
        /// IsEnabled is required like the rest, so even a disabled configuration must set every
        /// string property when it is created.
        /// </summary>
        public required bool IsEnabled { get; set; }
        public required SingleSignOnProvider SsoProvider { get; set; }
        public required SingleSignOnType SsoType { get; set; }
        public required string BaseUrl { get; set; }
        public required string ClientId { get; set; }
        
        public required string ClientSecret { get; set; }
        
        public required string Authority { get; set; }
        
        public required string IdentityProviderCertificate { get; set; }
        
        public required string IdentityProviderIssuer { get; set; }
        
        public required string LoginUrl { get; set; }
        
        public required string LogoutUrl { get; set; }
        
        public required string AdministratorRoleName { get; set; }

        public required string ReadonlyRoleName { get; set; }
    }
}
