namespace jalridex.mdss.discovery;

/// <summary>
/// Class containing all account information
/// </summary>
public sealed class AccountMessage
{
    public required string Id { get; set; }
    /// <summary>
    /// Credentials travel as a plain string inside the message.
    /// </summary>
    public required string Credentials { get; set; }
}
