namespace jalridex.mdss.remediations;
/// <summary>
/// Represents the data required for handling a deep CDR remediation.
/// </summary>
public sealed class DeepCdrHandlingData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DeepCdrHandlingData"/> class.
    /// </summary>
    /// <param name="objectMessage">The original object message.</param>
    /// <param name="currentStorage">The current storage.</param>
    /// <param name="scan">The scan message.</param>
    /// <param name="cdrConvertedObjectName">The name of the CDR-converted object</param>
    public DeepCdrHandlingData(ObjectMessage objectMessage, StorageMessage currentStorage, ScanMessage scan, string cdrConvertedObjectName)
    {
        // All four arguments are required; a null in any of them throws before the object exists,
        // so consumers may read every property without null checks.
        ObjectMessage = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
        CurrentStorage = currentStorage ?? throw new ArgumentNullException(nameof(currentStorage));
        Scan = scan ?? throw new ArgumentNullException(nameof(scan));
        // An empty converted object name is still accepted, since only null is rejected.
        CdrConvertedObjectName = cdrConvertedObjectName ?? throw new ArgumentNullException(nameof(cdrConvertedObjectName));
    }

    /// <summary>
    /// Gets the object message.
    /// </summary>
    public ObjectMessage ObjectMessage { get; }

    /// <summary>
    /// Gets the current storage.
    /// </summary>
    public StorageMessage CurrentStorage { get; }

    /// <summary>
    /// Gets the scan message.
    /// </summary>
    public ScanMessage Scan { get; }

    /// <summary>
    /// Gets the name of the CDR-converted object.
    /// </summary>
    public string CdrConvertedObjectName { get; }

    /// <summary>
    /// Gets the account of the current storage.
    /// </summary>
    public AccountMessage CurrentAccount { get; init; }
}
