namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// A decrypt status could not be pushed to the SignalR clients.
    /// </summary>
    public sealed class CdrRevertBroadcastException : Exception
    {
        public CdrRevertBroadcastException(Exception innerException)
            : base("Failed to broadcast the decrypt status.", innerException)
        {
        }
    }
}
