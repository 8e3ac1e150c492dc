using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// A remediation strategy for a file. If ConfigurePendingRemediation returns false, the handler has
/// not claimed the file and should not proceed. HandleObjectScannedEvent then drives the
/// remediation steps, and scanInstanceId defaults to null.
/// </summary>
internal interface IFileRemediationHandler
{
    /// <summary>
    /// Stable, human-readable identifier used in logs to identify
    /// which handler is running.
    /// </summary>
    string HandlerIdentifier { get; }

    /// <summary>
    /// Returns true when this handler applies to the given workflow.
    /// </summary>
    bool IsApplicable(WorkflowDto workflowDto);

    /// <summary>
    /// The set of RemediationType values this handler can own for a given file.
    /// </summary>
    IReadOnlyList<RemediationType> HandledRemediationTypes { get; }

    /// <summary>
    /// Prepares pending remediation records for the file.
    /// Returns true if this handler claimed the file and should proceed; false otherwise.
    /// </summary>
    Task<bool> ConfigurePendingRemediation(
        FileDto fileDto,
        AccountDto accountDto,
        NewStorage storageDto,
        WorkflowDto workflowDto,
        ScanDto scanDto,
       string scanInstanceId =null,
       CancellationToken cancellationToken = default);

    /// <summary>
    /// Entry point that drives all remediation steps for the file.
    /// </summary>
    Task HandleObjectScannedEvent(
        FileDto fileDto,
        AccountDto accountDto,
        NewStorage storageDto,
        ScanDto scanDto,
        CancellationToken cancellationToken = default);
}
