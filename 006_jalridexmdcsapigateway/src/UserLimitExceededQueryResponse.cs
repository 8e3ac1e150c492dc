namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Answer to whether the user limit has been reached.
    /// </summary>
    public sealed class UserLimitExceededQueryResponse
    {
        internal bool IsExceeded { get; init; }
    }
}
