using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.security;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Cleans up stuck re-encryption sagas that have been in-progress for too long
/// This can happen when the saga is interrupted due to service restarts or crashes
/// </summary>
internal sealed class ReEncryptionSagaCleanupJob : MultiTenantJob, IReEncryptionSagaCleanupJob
{
    private readonly IReEncryptionSagaRepository _reEncryptionSagaRepository;
    
    // Consider a saga stuck if it's been in-progress for more than 15 minutes
    private const int StuckTimeoutMinutes = 15;

    public ReEncryptionSagaCleanupJob(
        IReEncryptionSagaRepository reEncryptionSagaRepository,
        IMediator mediator,
        ITenantProvider tenantProvider
    ) : base(mediator, tenantProvider)
    {
        _reEncryptionSagaRepository = reEncryptionSagaRepository;
    }

    protected override TimeSpan RunInterval => TimeSpan.FromMinutes(10); // Run every 10 minutes

    protected override string JobName => "ReEncryptionSagaCleanupJob";

    protected override bool UseSemaphore => true;

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var _ = TimeMeasure.Start(GetJobTemplateLog());
        await Execute(cancellationToken);
    }

    internal async Task Execute(CancellationToken cancellationToken)
    {
        // A saga started before now minus 15 minutes counts as stuck, e.g. at 10:30 UTC anything
        // started before 10:15 qualifies.
        var stuckThreshold = DateTime.UtcNow.AddMinutes(-StuckTimeoutMinutes);
        
        // Find sagas that are stuck (in-progress for too long)
        var stuckSagas = await _reEncryptionSagaRepository.GetStuckSagas(stuckThreshold, cancellationToken);

        if (stuckSagas.Count == 0) return;

        Log.Information("Found {StuckSagasCount} stuck re-encryption sagas to cleanup", stuckSagas.Count);

        var cleanedUpCount = 0;

        // One saga failing to update is logged and the loop continues; cancellation is rethrown
        // and stops the remaining sagas.
        foreach (var saga in stuckSagas)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Assumes StartTime is UTC, matching the threshold computed from UtcNow.
                var timeStuck = DateTime.UtcNow - saga.StartTime;

                Log.Warning("Marking stuck re-encryption saga {SagaId} as failed. " +
                           "Saga has been in progress for {TimeStuckMinutes} minutes (started at {StartTime})",
                    saga.Id, timeStuck.TotalMinutes, saga.StartTime);

                // Set the saga to Failed
                saga.Status = ReEncryptionSagaStatus.Failed;
                
                // Update the saga
                await _reEncryptionSagaRepository.Update(saga, cancellationToken);

                cleanedUpCount++;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Error(ex, "Failed to cleanup stuck re-encryption saga {SagaId}", saga.Id);
            }
        }

        if (cleanedUpCount > 0)
            Log.Information("Successfully cleaned up {CleanedUpCount} stuck re-encryption sagas", cleanedUpCount);
    }
}
