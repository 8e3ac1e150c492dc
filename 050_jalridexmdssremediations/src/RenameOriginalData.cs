namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the data associated with the original object to be renamed.
/// </summary>
public sealed class RenameOriginalData
{
    /// <summary>
    /// Gets the original object message.
    /// </summary>
    public ObjectMessage OriginalObject { get; }

    /// <summary>
    /// Gets the current storage message.
    /// </summary>
    public StorageMessage CurrentStorage { get; }

    /// <summary>
    /// Gets the scan message.
    /// </summary>
    public ScanMessage Scan { get; }

    /// <summary>
    /// Gets the object identity ID.
    /// </summary>
    public string ObjectIdentityId { get; }

    /// <summary>
    /// Gets or sets the hash of the object identity.
    /// </summary>
    public string ObjectIdentityHash { get; set; }

    /// <summary>
    /// Gets or sets the current account message.
    /// </summary>
    public AccountMessage CurrentAccount { get; set; }
}
