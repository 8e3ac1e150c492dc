/*
 * Defines SSO type and provider DTO enums; OpenIdConnect is the sole type.
 */
namespace jalridex.mdss.identity.service;

public enum SingleSignOnTypeDto
{
    OpenIdConnect
}

public enum SingleSignOnProviderDto
{
    Azure,
    Okta,
    Auth0,
    Adfs,
    PingFederate
}
