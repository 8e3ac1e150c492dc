/*
 * Identity provider used for single sign-on.
 */
namespace jalridex.mdss.core.infrastructure;

public enum SingleSignOnProvider
{
    Azure,
    Okta,
    Auth0,
    Adfs,
    PingFederate,
    Jalridex,
}
