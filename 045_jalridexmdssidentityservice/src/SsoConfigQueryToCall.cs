namespace jalridex.mdss.identity.service;

/// <summary>
/// Specifies the type of SSO configuration query to perform.
/// </summary>
internal enum SsoConfigQueryToCall
{
    /// <summary>
    /// GetFirst takes any stored config, while GetByFilter narrows by criteria.
    /// </summary>
    GetFirst,
    GetByFilter
}
