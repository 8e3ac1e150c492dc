namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Subscribes the credential re-encryption saga steps.
/// </summary>
internal interface IEncryptionService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
