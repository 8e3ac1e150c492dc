namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Names which user field an update changed.
    /// </summary>
    internal enum UpdatedUserProperty
    {
        FullName,
        Password,
        Email
    }
}
