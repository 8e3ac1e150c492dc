namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Post is 0 and the default.
/// </summary>
public enum RequestType
{
    /// <summary>
    /// Post (Create) Request Type.
    /// </summary>
    Post,
    /// <summary>
    /// Put (Update) Request Type.
    /// </summary>
    Put
}
