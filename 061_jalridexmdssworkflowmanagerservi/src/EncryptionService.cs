/*
 * Runs a per-tenant, three-stage key rotation for encrypted credentials held in workflow manager
 * data. Re-encryption writes values under a new key into temporary columns, promotion moves them
 * into the live columns, and rollback clears and drops the temporary columns. OnStarted first
 * republishes pending acknowledgments through a recovery helper, then subscribes nine handlers:
 * one per stage for each of three data sets, which are account snapshots and workflow snapshots in
 * scan_workflow_snapshots and move/copy configurations in remediations. Every handler opens its
 * own DI scope and configures the tenant from the event before resolving any repository or the
 * DbContext. Re-encryption handlers answer with an acknowledgment event, while promote and
 * rollback handlers delete the stored event once their column work finishes.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Holds only the two injected services. Everything tied to one event, such as the DbContext,
/// repositories, cache service and AES instances, is resolved from a fresh scope inside each
/// handler, so handlers do not share those objects through this class.
/// </summary>
internal sealed class EncryptionService : IEncryptionService
{
    /// <summary>
    /// Service names stamped on acknowledgments. Each names one re-encryption data set and is also
    /// the key ServiceNames uses to filter pending acknowledgments during startup recovery.
    /// </summary>
    private const string AccountWorkflowSnapshotsServiceName = "AccountWorkflowSnapshots";
    private const string AccountRemediationsServiceName = "AccountRemediations";
    private const string WorkflowSnapshotRemediationsServiceName = "WorkflowSnapshotRemediations";

    /// <summary>
    /// Service names that this reEncryption service manages and accepts acknowledgments for.
    /// If an acknowledgment arrives for a service not in this set, it is ignored.
    /// </summary>
    private static readonly HashSet<string> ServiceNames =
    [
        AccountWorkflowSnapshotsServiceName,
        AccountRemediationsServiceName,
        WorkflowSnapshotRemediationsServiceName
    ];

    /// <summary>
    /// Table and column names are passed as plain strings to the DbContext column helpers, so a
    /// rename in the entity model has to be mirrored here. AccountSnapshot and WorkflowSnapshot
    /// pair with temporary columns on scan_workflow_snapshots, and Configuration pairs with one on
    /// remediations.
    /// </summary>
    private const string ScanWorkflowSnapshotsTableName = "scan_workflow_snapshots";
    private const string RemediationsTableName = "remediations";
    private const string AccountSnapshotColumnName = "AccountSnapshot";
    private const string ConfigurationColumnName = "Configuration";
    private const string WorkflowSnapshotColumnName = "WorkflowSnapshot";
    /// <summary>
    /// Each temporary column holds new-key values between re-encryption and promotion. A re-encrypt
    /// handler creates it and fills it row by row. It is then either moved into its live column
    /// (promote) or nulled and dropped (rollback).
    /// </summary>
    private const string AccountSnapshotTempColumnName = "AccountSnapshot_reencrypted_temp";
    private const string ConfigurationTempColumnName = "Configuration_reencrypted_temp";
    private const string WorkflowSnapshotTempColumnName = "WorkflowSnapshot_reencrypted_temp";

    /// <summary>
    /// Only long-lived dependencies are kept as fields. Scoped services such as the DbContext are
    /// resolved per event through this factory instead.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IEventBusService _eventBusService;

    public EncryptionService(IServiceScopeFactory serviceScopeFactory, IEventBusService eventBusService)
    {
        // Null dependencies fail at construction rather than when the first event arrives.
        _serviceScopeFactory = serviceScopeFactory ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    /// <summary>
    /// Recovery runs before any subscription, so pending acknowledgments are republished before
    /// this instance receives new re-encryption, promote or rollback commands. Cancellation is
    /// checked once up front, and each awaited call also receives the token.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Recover and resend any pending data re-encryption acknowledged events
        await RecoverAndResendPendingEvents(cancellationToken);

        // Subscribe to re-encryption events
        await _eventBusService.SubscribeToReEncryptAccountWorkflowSnapshotsEvent(ReEncryptAccountWorkflowSnapshotsEventHandler, cancellationToken);
        await _eventBusService.SubscribeToReEncryptAccountRemediationsEvent(ReEncryptAccountRemediationsEventHandler, cancellationToken);
        await _eventBusService.SubscribeToReEncryptWorkflowSnapshotRemediationsEvent(ReEncryptWorkflowSnapshotRemediationsEventHandler, cancellationToken);

        // Subscribe to promote events
        await _eventBusService.SubscribeToPromoteAccountWorkflowSnapshotsEvent(PromoteAccountWorkflowSnapshotsEventHandler, cancellationToken);
        await _eventBusService.SubscribeToPromoteAccountRemediationsEvent(PromoteAccountRemediationsEventHandler, cancellationToken);
        await _eventBusService.SubscribeToPromoteWorkflowSnapshotRemediationsEvent(PromoteWorkflowSnapshotRemediationsEventHandler, cancellationToken);

        // Subscribe to rollback events
        await _eventBusService.SubscribeToRollbackAccountWorkflowSnapshotsEvent(RollbackAccountWorkflowSnapshotsEventHandler, cancellationToken);
        await _eventBusService.SubscribeToRollbackAccountRemediationsEvent(RollbackAccountRemediationsEventHandler, cancellationToken);
        await _eventBusService.SubscribeToRollbackWorkflowSnapshotRemediationsEvent(RollbackWorkflowSnapshotRemediationsEventHandler, cancellationToken);
    }

    /// <summary>
    /// Rolls back account snapshot credentials. When the tenant has no snapshots,
    /// SetupWorkflowSnapshotRollbackScope returns null after it has already deleted the event and
    /// disposed its scope, so nothing is left to do here.
    /// </summary>
    private async Task RollbackAccountWorkflowSnapshotsEventHandler(RollbackAccountScanWorkflowSnapshotsEvent rollbackEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scopeResult = await SetupWorkflowSnapshotRollbackScope(rollbackEvent, cancellationToken);
        if (scopeResult is null)
        {
            return;
        }

        // The returned scope is owned here from now on. The using declaration disposes it on every
        // exit, including the logged-exception paths below.
        using var scope = scopeResult.Value.scope;
        var eventsRepository = scopeResult.Value.eventsRepository;

        try
        {
            Serilog.Log.Information("Starting rollback operation for account credentials from scan workflow snapshot");

            await ProcessScanWorkflowSnapshotsRollback(scope, rollbackEvent.TenantId, cancellationToken);

            // The event record is removed only after the column has been nulled and dropped. On
            // cancellation or failure the catch blocks log and return, leaving the record in the
            // events repository.
            await eventsRepository.Delete(rollbackEvent.Id, cancellationToken);
            Serilog.Log.Information("Successfully completed rollback operation for account credentials from scan workflow snapshot");
        }
        catch (OperationCanceledException ex)
        {
            // Neither cancellation nor other failures propagate to the event bus. Both are logged
            // and the handler completes normally.
            Serilog.Log.Information(ex, "Rollback account credentials from scan workflow snapshot operation was cancelled");
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Failed to rollback account credentials from scan workflow snapshot");
        }
    }

    /// <summary>
    /// Shared setup for rollback handlers that only operate on <see cref="ScanWorkflowSnapshot"/>s:
    /// creates a scope, configures the tenant, resolves the events repository, and short-circuits
    /// (after deleting the event) when there is nothing to roll back. Returns <c>null</c> in the
    /// short-circuit case so the caller can return early; otherwise the caller owns disposal of
    /// the returned scope.
    /// </summary>
    private async Task<(IServiceScope scope, IEventsRepository eventsRepository)?> SetupWorkflowSnapshotRollbackScope<TEvent>(TEvent rollbackEvent, CancellationToken cancellationToken)
        where TEvent : EventBusInternalMessage
    {
        // The tenant is configured right after the scope is created, so the repositories resolved
        // afterwards from the same provider see that tenant setting.
        var scope = _serviceScopeFactory.CreateScope();
        scope.ServiceProvider.GetRequiredService<ITenantProvider>().ConfigureFromEvent(rollbackEvent);

        var eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();
        var workflowSnapshotRepository = scope.ServiceProvider.GetRequiredService<IScanWorkflowSnapshotRepository>();
        var workflowSnapshots = await workflowSnapshotRepository.GetAll(cancellationToken);

        // No snapshots for the tenant means there is nothing to roll back. The event is deleted
        // and the scope disposed here, so the caller must not use a scope when null comes back.
        if (!workflowSnapshots.Any())
        {
            await eventsRepository.Delete(rollbackEvent.Id.ToString(), cancellationToken);
            scope.Dispose();
            return null;
        }

        // On this path disposal becomes the caller's job. Both callers wrap the scope in a using
        // declaration.
        return (scope, eventsRepository);
    }

    /// <summary>
    /// Undoes an account-snapshot re-encryption for one tenant. Nulling is limited by tenantId,
    /// whereas RemoveTemporaryColumnAsync receives only the table and column. The two calls run in
    /// sequence, so an exception in the first skips the drop.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Requires integration tests with a real PostgreSQL database — raw SQL operations cannot run in a unit test context.")]
    private static async Task ProcessScanWorkflowSnapshotsRollback(IServiceScope scope, string tenantId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var dbContext = scope.ServiceProvider.GetRequiredService<WorkflowManagerDbContext>();

        // Rollback operation is to clear the temporary column data
        await dbContext.NullifyTempColumnAsync(ScanWorkflowSnapshotsTableName, AccountSnapshotTempColumnName, tenantId, cancellationToken);

        // Remove the temporary column completely
        await dbContext.RemoveTemporaryColumnAsync(ScanWorkflowSnapshotsTableName, AccountSnapshotTempColumnName, cancellationToken);
    }

    /// <summary>
    /// Rolls back remediation configurations, handling its scope inline with try/finally instead of
    /// the shared setup. Its shortcut test looks for any remediation that has a configuration and
    /// Move or Copy handling. A tenant with only other remediations gets the event deleted without
    /// touching the table.
    /// </summary>
    private async Task RollbackAccountRemediationsEventHandler(RollbackAccountRemediationsEvent rollbackEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>().ConfigureFromEvent(rollbackEvent);

            var eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();

            var remediationRepository = scope.ServiceProvider.GetRequiredService<IRemediationsRepository>();
            var allRemediations = await remediationRepository.GetAll(cancellationToken);

            // For example, a Move remediation with a null configuration and a remediation of
            // another type with a configuration both fail this test. Any is then false, and the
            // event is just deleted.
            if (!allRemediations.Any(r => r.Configuration != null && (r.HandlingType == RemediationHandlingType.Move || r.HandlingType == RemediationHandlingType.Copy)))
            {
                await eventsRepository.Delete(rollbackEvent.Id, cancellationToken);
                return;
            }

            try
            {
                Serilog.Log.Information("Starting rollback operation for storages");

                await ProcessRemediationsRollback(scope, rollbackEvent.TenantId, cancellationToken);

                await eventsRepository.Delete(rollbackEvent.Id, cancellationToken);
                Serilog.Log.Information("Successfully completed rollback operation for storages");
            }
            catch (OperationCanceledException ex)
            {
                Serilog.Log.Information(ex, "Rollback storages operation was cancelled");
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Failed to rollback storages");
            }
        }
        finally
        {
            // Runs on every path, including the early return above and the logged exceptions.
            scope.Dispose();
        }
    }

    /// <summary>
    /// Follows the same flow as the account-snapshot rollback, but clears and drops the
    /// WorkflowSnapshot temporary column instead.
    /// </summary>
    private async Task RollbackWorkflowSnapshotRemediationsEventHandler(RollbackScanWorkflowSnapshotRemediationsEvent rollbackEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scopeResult = await SetupWorkflowSnapshotRollbackScope(rollbackEvent, cancellationToken);
        if (scopeResult is null)
        {
            return;
        }

        using var scope = scopeResult.Value.scope;
        var eventsRepository = scopeResult.Value.eventsRepository;

        try
        {
            Serilog.Log.Information("Starting rollback operation for credentials configuration from workflow snapshot");

            await ProcessWorkflowSnapshotRollback(scope, rollbackEvent.TenantId, cancellationToken);

            await eventsRepository.Delete(rollbackEvent.Id, cancellationToken);
            Serilog.Log.Information("Successfully completed rollback operation for credentials configuration from workflow snapshot");
        }
        catch (OperationCanceledException ex)
        {
            Serilog.Log.Information(ex, "Rollback credentials configuration from workflow snapshot operation was cancelled");
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Failed to rollback credentials configuration from workflow snapshot");
        }
    }

    /// <summary>
    /// Clears this tenant's temporary Configuration values in remediations, then drops the column.
    /// The drop call carries no tenant id.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Requires integration tests with a real PostgreSQL database — raw SQL operations cannot run in a unit test context.")]
    private static async Task ProcessRemediationsRollback(IServiceScope scope, string tenantId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var dbContext = scope.ServiceProvider.GetRequiredService<WorkflowManagerDbContext>();

        // Rollback operation is to clear the temporary column data
        await dbContext.NullifyTempColumnAsync(RemediationsTableName, ConfigurationTempColumnName, tenantId, cancellationToken);

        // Remove the temporary column completely
        await dbContext.RemoveTemporaryColumnAsync(RemediationsTableName, ConfigurationTempColumnName, cancellationToken);
    }

    /// <summary>
    /// Does the same for the WorkflowSnapshot temporary column of scan_workflow_snapshots.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Requires integration tests with a real PostgreSQL database — raw SQL operations cannot run in a unit test context.")]
    private static async Task ProcessWorkflowSnapshotRollback(IServiceScope scope, string tenantId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var dbContext = scope.ServiceProvider.GetRequiredService<WorkflowManagerDbContext>();

        // Rollback operation is to clear the temporary column data
        await dbContext.NullifyTempColumnAsync(ScanWorkflowSnapshotsTableName, WorkflowSnapshotTempColumnName, tenantId, cancellationToken);

        // Remove the temporary column completely
        await dbContext.RemoveTemporaryColumnAsync(ScanWorkflowSnapshotsTableName, WorkflowSnapshotTempColumnName, cancellationToken);
    }

    /// <summary>
    /// Promotes account snapshots. When the tenant has snapshots, the temporary AccountSnapshot
    /// values go into the live column and the temporary column is removed. The stored event is
    /// deleted only when both steps complete.
    /// </summary>
    private async Task PromoteAccountWorkflowSnapshotsEventHandler(PromoteAccountScanWorkflowSnapshotsEvent promoteEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>().ConfigureFromEvent(promoteEvent);

            var eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();

            var workflowSnapshotRepository = scope.ServiceProvider.GetRequiredService<IScanWorkflowSnapshotRepository>();
            var workflowSnapshots = await workflowSnapshotRepository.GetAll(cancellationToken);

            // With no snapshots there is nothing to promote, so the event is deleted without
            // touching any column.
            if (!workflowSnapshots.Any())
            {
                await eventsRepository.Delete(promoteEvent.Id, cancellationToken);
                return;
            }

            try
            {
                Serilog.Log.Information("Starting promote operation for account credentials from scan workflow snapshot");

                await ProcessAccountSnapshotPromotion(scope, promoteEvent.TenantId, cancellationToken);

                await eventsRepository.Delete(promoteEvent.Id, cancellationToken);
                Serilog.Log.Information("Successfully completed promote operation for account credentials from scan workflow snapshot");
            }
            catch (OperationCanceledException ex)
            {
                Serilog.Log.Information(ex, "Promote account credentials from scan workflow snapshot operation was cancelled");
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Failed to promote account credentials from scan workflow snapshot");
            }
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Moves AccountSnapshot_reencrypted_temp into AccountSnapshot for this tenant, then drops the
    /// temporary column. It passes "jsonB" as the fourth argument, where the remediation promotion
    /// passes null; how that argument is applied is decided inside MoveColumnDataAsync.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Requires integration tests with a real PostgreSQL database — raw SQL operations cannot run in a unit test context.")]
    private static async Task ProcessAccountSnapshotPromotion(IServiceScope scope, string tenantId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var dbContext = scope.ServiceProvider.GetRequiredService<WorkflowManagerDbContext>();

        // Promote operation is to move the data from temp column to original column
        await dbContext.MoveColumnDataAsync(ScanWorkflowSnapshotsTableName, AccountSnapshotTempColumnName, AccountSnapshotColumnName, "jsonB", tenantId, cancellationToken);

        // Then remove the temporary column
        await dbContext.RemoveTemporaryColumnAsync(ScanWorkflowSnapshotsTableName, AccountSnapshotTempColumnName, cancellationToken);
    }

    /// <summary>
    /// Promotes remediation configurations. The distinct workflow ids of move/copy remediations
    /// that have a configuration serve both as the shortcut test and as the list of cached
    /// workflows to evict after the move.
    /// </summary>
    private async Task PromoteAccountRemediationsEventHandler(PromoteAccountRemediationsEvent promoteEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>().ConfigureFromEvent(promoteEvent);

            var eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();

            var remediationRepository = scope.ServiceProvider.GetRequiredService<IRemediationsRepository>();

            var allRemediations = await remediationRepository.GetAll(cancellationToken);

            // For example, remediations A and B in workflow W1 and C in W2, all Move or Copy with
            // configurations, yield [W1, W2]. Two cache entries are then removed below rather than
            // three.
            var moveCopyWorkflowIds = allRemediations.Where(r => r.Configuration != null && r.HandlingType.IsTypeMoveOrCopy()).Select(r => r.WorkflowId).Distinct().ToList();
            if (moveCopyWorkflowIds.Count == 0)
            {
                await eventsRepository.Delete(promoteEvent.Id, cancellationToken);
                return;
            }

            try
            {
                Serilog.Log.Information("Starting promote operation for credentials configuration from remediations");

                await ProcessRemediationsPromotion(scope, promoteEvent.TenantId, cancellationToken);
                // A read between staging and promote caches the workflow again under the old key.
                var cacheHashService = scope.ServiceProvider.GetRequiredService<ICacheServiceFactory>().CreateHashService();
                // Eviction runs only after the column move has finished. If an eviction throws,
                // the generic catch logs it and the event record stays in place, although the data
                // has already moved.
                foreach (var workflowId in moveCopyWorkflowIds)
                    await cacheHashService.RemoveCacheItem("Workflow-" + workflowId, cancellationToken);

                await eventsRepository.Delete(promoteEvent.Id, cancellationToken);
                Serilog.Log.Information("Successfully completed promote operation for credentials configuration from remediations");
            }
            catch (OperationCanceledException ex)
            {
                Serilog.Log.Information(ex, "Promote credentials configuration from remediations operation was cancelled");
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Failed to promote credentials configuration from remediations");
            }
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Moves Configuration_reencrypted_temp into Configuration for this tenant with a null fourth
    /// argument, unlike the snapshot promotions, then drops the temporary column.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Requires integration tests with a real PostgreSQL database — raw SQL operations cannot run in a unit test context.")]
    private static async Task ProcessRemediationsPromotion(IServiceScope scope, string tenantId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var dbContext = scope.ServiceProvider.GetRequiredService<WorkflowManagerDbContext>();

        // Promote operation is to move the data from temp column to original column
        await dbContext.MoveColumnDataAsync(RemediationsTableName, ConfigurationTempColumnName, ConfigurationColumnName, null, tenantId, cancellationToken);

        // Then remove the temporary column
        await dbContext.RemoveTemporaryColumnAsync(RemediationsTableName, ConfigurationTempColumnName, cancellationToken);
    }

    /// <summary>
    /// Promotes the workflow snapshot JSON. It has the same shape as the account-snapshot promotion
    /// but works on the WorkflowSnapshot columns.
    /// </summary>
    private async Task PromoteWorkflowSnapshotRemediationsEventHandler(PromoteScanWorkflowSnapshotRemediationsEvent promoteEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>().ConfigureFromEvent(promoteEvent);
            var eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();

            var workflowSnapshotRepository = scope.ServiceProvider.GetRequiredService<IScanWorkflowSnapshotRepository>();
            var workflowSnapshots = await workflowSnapshotRepository.GetAll(cancellationToken);

            if (!workflowSnapshots.Any())
            {
                await eventsRepository.Delete(promoteEvent.Id, cancellationToken);
                return;
            }

            try
            {
                Serilog.Log.Information("Starting promote operation for credentials configuration from workflow snapshot");

                await ProcessWorkflowSnapshotPromotions(scope, promoteEvent.TenantId, cancellationToken);

                await eventsRepository.Delete(promoteEvent.Id, cancellationToken);
                Serilog.Log.Information("Successfully completed promote operation for credentials configuration from workflow snapshot");
            }
            catch (OperationCanceledException ex)
            {
                Serilog.Log.Information(ex, "Promote credentials configuration from workflow snapshot operation was cancelled");
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Failed to promote credentials configuration from workflow snapshot");
            }
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Moves WorkflowSnapshot_reencrypted_temp into WorkflowSnapshot for this tenant, then drops
    /// the temporary column.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Requires integration tests with a real PostgreSQL database — raw SQL operations cannot run in a unit test context.")]
    private static async Task ProcessWorkflowSnapshotPromotions(IServiceScope scope, string tenantId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var dbContext = scope.ServiceProvider.GetRequiredService<WorkflowManagerDbContext>();

        // Promote operation is to move the data from temp column to original column
        await dbContext.MoveColumnDataAsync(ScanWorkflowSnapshotsTableName, WorkflowSnapshotTempColumnName, WorkflowSnapshotColumnName, "jsonB", tenantId, cancellationToken);

        // Then remove the temporary column
        await dbContext.RemoveTemporaryColumnAsync(ScanWorkflowSnapshotsTableName, WorkflowSnapshotTempColumnName, cancellationToken);
    }

    /// <summary>
    /// Recovers and resends pending data re-encryption acknowledged events on startup
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    private async Task RecoverAndResendPendingEvents(CancellationToken cancellationToken)
    {
        // The predicate limits recovery to acknowledgments whose ServiceName is one of the three
        // in ServiceNames. The literal label is handed to the helper unchanged, and events are
        // republished through the same publish method SendAcknowledgment uses.
        await EncryptionEventRecoveryHelper.RecoverAndResendPendingDataReEncryptionAcknowledgedEvents<DataReEncryptionAcknowledgedEvent>(
            _serviceScopeFactory,
            _eventBusService.PublishDataReEncryptionAcknowledgedEvent,
            eventObj => ServiceNames.Contains(eventObj.ServiceName),
            "WorkflowManager",
            cancellationToken);
    }

    /// <summary>
    /// Handles the ReEncryptAccountScanWorkflowSnapshotsEvent. Subscribed in OnStarted().
    /// </summary>
    /// <param name="reEncryptEvent">The re-encryption event</param>
    /// <param name="cancellationToken">Cancellation token</param>
    private async Task ReEncryptAccountWorkflowSnapshotsEventHandler(ReEncryptAccountScanWorkflowSnapshotsEvent reEncryptEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>().ConfigureFromEvent(reEncryptEvent);

            // This DbContext adds the temporary column here and is then passed to
            // ProcessAccountReEncryption, which writes each row through it.
            var dbContext = scope.ServiceProvider.GetRequiredService<WorkflowManagerDbContext>();

            var workflowSnapshotRepository = scope.ServiceProvider.GetRequiredService<IScanWorkflowSnapshotRepository>();
            var workflowSnapshots = await workflowSnapshotRepository.GetAll(cancellationToken);

            // A tenant with no snapshots is acknowledged as a success without creating the
            // temporary column. A later promote or rollback for that tenant then takes its own
            // empty-snapshot shortcut.
            if (!workflowSnapshots.Any())
            {
                await SendAcknowledgment(scope, reEncryptEvent, AccountWorkflowSnapshotsServiceName, isSuccess: true, cancellationToken: cancellationToken);
                return;
            }

            // Create the temporary column (idempotent - safe within retry scenarios)
            await dbContext.AddTemporaryColumnAsync(ScanWorkflowSnapshotsTableName, AccountSnapshotTempColumnName, cancellationToken);

            // The column is added before this try, so an exception while adding it leaves the
            // handler after the finally, with no acknowledgment sent. Inside the try, cancellation
            // leaves isSuccess false and errorMessage null, while any other exception puts its
            // message into the acknowledgment.
            bool isSuccess = false;
            string? errorMessage = null;
            try
            {
                Serilog.Log.Information("Starting account credentials from scan workflow snapshot re-encryption process for saga {SagaId}", reEncryptEvent.SagaId);
                // The snapshots loaded above are passed in and re-encrypted in memory, so the
                // repository is not queried a second time.
                await ProcessAccountReEncryption(scope, reEncryptEvent, dbContext, workflowSnapshots, cancellationToken);
                isSuccess = true;
                Serilog.Log.Information("Successfully completed account credentials from scan workflow snapshot re-encryption for saga {SagaId}", reEncryptEvent.SagaId);
            }
            catch (OperationCanceledException ex)
            {
                Serilog.Log.Information(ex, "account credentials from scan workflow snapshot re-encryption operation was cancelled for saga {SagaId}", reEncryptEvent.SagaId);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                Serilog.Log.Error(ex, "Failed to re-encrypt account credentials from scan workflow snapshot for saga {SagaId}", reEncryptEvent.SagaId);
            }

            // Sent whether processing succeeded, failed or was cancelled. The event id, saga id,
            // tenant and new key all come from the incoming command.
            await SendAcknowledgment(scope, reEncryptEvent, AccountWorkflowSnapshotsServiceName, isSuccess, errorMessage, cancellationToken);
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Handles the ReEncryptAccountRemediationsEvent. Subscribed in OnStarted().
    /// </summary>
    /// <param name="reEncryptEvent">The re-encryption event</param>
    /// <param name="cancellationToken">Cancellation token</param>
    private async Task ReEncryptAccountRemediationsEventHandler(ReEncryptAccountRemediationsEvent reEncryptEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>().ConfigureFromEvent(reEncryptEvent);

            var dbContext = scope.ServiceProvider.GetRequiredService<WorkflowManagerDbContext>();

            var remediationRepository = scope.ServiceProvider.GetRequiredService<IRemediationsRepository>();
            var allRemediations = await remediationRepository.GetAll(cancellationToken);

            // Only move/copy remediations with a configuration carry destination credentials. The
            // rest are filtered out here and never get a temporary value.
            var moveCopyRemediations = allRemediations
                .Where(r => r.Configuration != null &&
                            (r.HandlingType == RemediationHandlingType.Move || r.HandlingType == RemediationHandlingType.Copy))
                .ToList();

            // With no qualifying remediation, success is acknowledged without adding the
            // Configuration temporary column.
            if (moveCopyRemediations.Count == 0)
            {
                await SendAcknowledgment(scope, reEncryptEvent, AccountRemediationsServiceName, isSuccess: true, cancellationToken: cancellationToken);
                return;
            }

            // Create the temporary column (idempotent - safe within retry scenarios)
            await dbContext.AddTemporaryColumnAsync(RemediationsTableName, ConfigurationTempColumnName, cancellationToken);

            bool isSuccess = false;
            string? errorMessage = null;
            try
            {
                Serilog.Log.Information("Starting credentials configuration from remediations re-encryption process for saga {SagaId}", reEncryptEvent.SagaId);
                await ProcessConfigurationReEncryption(scope, reEncryptEvent, dbContext, moveCopyRemediations, cancellationToken);
                isSuccess = true;
                Serilog.Log.Information("Successfully completed credentials configuration from remediations re-encryption for saga {SagaId}", reEncryptEvent.SagaId);
            }
            catch (OperationCanceledException ex)
            {
                Serilog.Log.Information(ex, "credentials configuration from remediations operation was cancelled for saga {SagaId}", reEncryptEvent.SagaId);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                Serilog.Log.Error(ex, "Failed to re-encrypt credentials configuration from remediations for saga {SagaId}", reEncryptEvent.SagaId);
            }

            await SendAcknowledgment(scope, reEncryptEvent, AccountRemediationsServiceName, isSuccess, errorMessage, cancellationToken);
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Handles the ReEncryptScanWorkflowSnapshotRemediationsEvent. Subscribed in OnStarted().
    /// </summary>
    /// <param name="reEncryptEvent">The re-encryption event</param>
    /// <param name="cancellationToken">Cancellation token</param>
    private async Task ReEncryptWorkflowSnapshotRemediationsEventHandler(ReEncryptScanWorkflowSnapshotRemediationsEvent reEncryptEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>().ConfigureFromEvent(reEncryptEvent);

            var dbContext = scope.ServiceProvider.GetRequiredService<WorkflowManagerDbContext>();

            var workflowSnapshotRepository = scope.ServiceProvider.GetRequiredService<IScanWorkflowSnapshotRepository>();
            var workflowSnapshots = await workflowSnapshotRepository.GetAll(cancellationToken);

            // This shortcut only checks that snapshots exist. Snapshots whose workflows hold no
            // move/copy remediation are still re-serialized and written to the temporary column.
            if (!workflowSnapshots.Any())
            {
                await SendAcknowledgment(scope, reEncryptEvent, WorkflowSnapshotRemediationsServiceName, isSuccess: true, cancellationToken: cancellationToken);
                return;
            }

            // Create the temporary column (idempotent - safe within retry scenarios)
            await dbContext.AddTemporaryColumnAsync(ScanWorkflowSnapshotsTableName, WorkflowSnapshotTempColumnName, cancellationToken);

            // Outcome handling matches the other re-encrypt handlers: cancellation yields a failed
            // acknowledgment with no message, and other exceptions supply theirs.
            bool isSuccess = false;
            string? errorMessage = null;
            try
            {
                Serilog.Log.Information("Starting credentials configuration from workflow snapshot re-encryption process for saga {SagaId}", reEncryptEvent.SagaId);
                await ProcessWorkflowSnapshotRemediations(scope, reEncryptEvent, dbContext, workflowSnapshots, cancellationToken);
                isSuccess = true;
                Serilog.Log.Information("Successfully completed credentials configuration from workflow snapshot re-encryption for saga {SagaId}", reEncryptEvent.SagaId);
            }
            catch (OperationCanceledException ex)
            {
                Serilog.Log.Information(ex, "credentials configuration from workflow snapshot re-encryption operation was cancelled for saga {SagaId}", reEncryptEvent.SagaId);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                Serilog.Log.Error(ex, "Failed to re-encrypt credentials configuration from workflow snapshot for saga {SagaId}", reEncryptEvent.SagaId);
            }

            await SendAcknowledgment(scope, reEncryptEvent, WorkflowSnapshotRemediationsServiceName, isSuccess, errorMessage, cancellationToken);
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Processes workflow snapshot remediations re-encryption by processing all workflow snapshots outside the transaction scope
    /// </summary>
    private static async Task ProcessWorkflowSnapshotRemediations(IServiceScope scope, ReEncryptScanWorkflowSnapshotRemediationsEvent reEncryptEvent, WorkflowManagerDbContext dbContext, IEnumerable<ScanWorkflowSnapshot> workflowSnapshots, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var aesFactory = scope.ServiceProvider.GetRequiredService<IManagedAesFactory>();

        var cacheServiceFactory = scope.ServiceProvider.GetRequiredService<ICacheServiceFactory>();
        var cacheHashService = cacheServiceFactory.CreateHashService();

        // The event's NewKey builds the encrypting instance, and the parameterless call builds the
        // one used to decrypt current values. Both are reused for every snapshot in the loop.
        var newAes = aesFactory.CreateManagedAes(reEncryptEvent.NewKey);
        var oldAes = aesFactory.CreateManagedAes();

        // Each snapshot is handled on its own. Its full WorkflowDto, carrying the rebuilt
        // remediation list, is written to the WorkflowSnapshot temporary column and its cache
        // entry is evicted. A null serialization skips both the write and the eviction, so that
        // row gets no temporary value.
        foreach (var workflowSnapshot in workflowSnapshots)
        {
            // These remediation objects belong to the loaded entity. ProcessRemediations replaces
            // their Configuration in place as well as collecting them into the new list.
            var remediations = workflowSnapshot.WorkflowSnapshot!.Remediations;
            var updatedRemediations = new List<RemediationDto>();

            // The list is rebuilt rather than edited in place. ProcessRemediations adds every
            // remediation, re-encrypted where it can be, so the serialized snapshot keeps them all.
            ProcessRemediations(remediations, updatedRemediations, workflowSnapshot, oldAes, newAes);

            // Assign back to the workflow object
            workflowSnapshot.WorkflowSnapshot.Remediations = updatedRemediations;

            // Serialize the updated WorkflowSnapshot back to JSON
            var updatedWorkflowSnapshot = JsonParser<WorkflowDto>.Serialize(workflowSnapshot.WorkflowSnapshot);

            if (updatedWorkflowSnapshot != null)
            {
                // The cache key is the snapshot id with the "ScanWorkflowSnapshots-" prefix. The
                // account path evicts the same key, since both columns sit on the same row.
                await dbContext.UpdateTemporaryColumnAsync(ScanWorkflowSnapshotsTableName, WorkflowSnapshotTempColumnName, workflowSnapshot.Id, updatedWorkflowSnapshot, cancellationToken);

                // Invalidate cache immediately after successful update
                await cacheHashService.RemoveCacheItem("ScanWorkflowSnapshots-" + workflowSnapshot.Id, cancellationToken);
                Serilog.Log.Debug("Successfully re-encrypted remediation credentials and invalidated cache for scan workflow snapshot {SnapshotId}", workflowSnapshot.Id);
            }
        }
    }

    /// <summary>
    /// Processes remediations re-encryption by separating remediations that require re-encryption from those that don't
    /// </summary>
    private static void ProcessRemediations(IEnumerable<RemediationDto> remediations, List<RemediationDto> updatedRemediations, ScanWorkflowSnapshot workflowSnapshot, IManagedAes oldAes, IManagedAes newAes)
    {
        // Separate remediations with move/copy handling types that require re-encryption
        foreach (var remediation in remediations)
        {
            // Each remediation is added to updatedRemediations exactly once and in its original
            // order. For example, [other, Move, Copy] yields the same three objects, with the two
            // move/copy configurations now holding destination credentials under the new key.
            if (remediation.HandlingType != RemediationHandlingType.Move && remediation.HandlingType != RemediationHandlingType.Copy)
            {
                updatedRemediations.Add(remediation);
                continue;
            }

            // A configuration that cannot be deserialized is logged and kept unchanged, so the
            // snapshot written to the temporary column still holds that remediation.
            var config = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediation.Configuration!);
            if (config == null)
            {
                Serilog.Log.Error("Failed to deserialize configuration for remediation {WorkflowSnapshotId}", workflowSnapshot.Id);
                updatedRemediations.Add(remediation);
                continue;
            }

            // Only DestinationAccountInformation.Credentials is re-encrypted, and the account Id
            // serves only ReEncryptSecretOnly's log message. An exception from that call, such as
            // unparsable credentials, stops all remaining snapshots. Snapshots already written
            // keep their temporary values, and the handler reports failure.
            var updatedCredentials = ReEncryptSecretOnly(config.DestinationAccountInformation.Credentials!, oldAes, newAes, config.DestinationAccountInformation.Id);

            config.DestinationAccountInformation.Credentials = updatedCredentials;
            var updatedConfigJson = JsonParser<MoveCopyRemediationConfigDto>.Serialize(config);

            // When serialization returns null the remediation is also kept with its configuration
            // unchanged in the list written back for this snapshot.
            if (updatedConfigJson == null)
            {
                Serilog.Log.Error("Failed to deserialize the updated configuration for remediation {WorkflowSnapshotId}", workflowSnapshot.Id);
                updatedRemediations.Add(remediation);
                continue;
            }

            // Configuration is replaced only once the new JSON exists. The listed object therefore
            // holds either the old configuration or the fully updated one, never a partial result.
            remediation.Configuration = updatedConfigJson;
            updatedRemediations.Add(remediation);
        }
    }

    /// <summary>
    /// Processes configuration re-encryption by iterating remediations outside the transaction scope
    /// </summary>
    private static async Task ProcessConfigurationReEncryption(IServiceScope scope, ReEncryptAccountRemediationsEvent reEncryptEvent, WorkflowManagerDbContext dbContext, IEnumerable<Remediation> remediations, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var aesFactory = scope.ServiceProvider.GetRequiredService<IManagedAesFactory>();

        var cacheServiceFactory = scope.ServiceProvider.GetRequiredService<ICacheServiceFactory>();
        var cacheHashService = cacheServiceFactory.CreateHashService();

        var newAes = aesFactory.CreateManagedAes(reEncryptEvent.NewKey);
        var oldAes = aesFactory.CreateManagedAes();

        // The caller has already filtered to move/copy remediations with a configuration, and the
        // same filter is applied again here. A configuration that fails to deserialize, or whose
        // re-serialization yields null, is skipped and gets no temporary value.
        foreach (var remediation in remediations
                     .Where(remediation => remediation.Configuration != null &&
                                          (remediation.HandlingType == RemediationHandlingType.Move ||
                                           remediation.HandlingType == RemediationHandlingType.Copy)))
        {
            var config = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediation.Configuration!);
            if (config == null)
            {
                Serilog.Log.Error("Failed to deserialize configuration for remediation {RemediationId}", remediation.Id);
                continue;
            }

            // An exception from ReEncryptSecretOnly stops this loop. Rows already written keep
            // their temporary values, and the handler sends a failed acknowledgment carrying the
            // exception message.
            var destReEncrypted = ReEncryptSecretOnly(config.DestinationAccountInformation.Credentials!, oldAes, newAes, config.DestinationAccountInformation.Id);
            config.DestinationAccountInformation.Credentials = destReEncrypted;

            var updatedConfigJson = JsonParser<MoveCopyRemediationConfigDto>.Serialize(config);
            if (updatedConfigJson != null)
            {
                // The write is keyed by remediation id. The eviction after it uses the workflow
                // id, because the cache key names the workflow that contains this remediation.
                await dbContext.UpdateTemporaryColumnAsync(RemediationsTableName, ConfigurationTempColumnName, remediation.Id, updatedConfigJson, cancellationToken);

                // Invalidate cache immediately after successful update
                await cacheHashService.RemoveCacheItem("Workflow-" + remediation.WorkflowId, cancellationToken);
                Serilog.Log.Debug("Successfully re-encrypted and invalidated the cached workflow of remediation {RemediationId}", remediation.Id);
            }
        }
    }

    /// <summary>
    /// Sends a data re-encryption acknowledgment event
    /// </summary>
    /// <param name="scope">The service scope</param>
    /// <param name="reEncryptEvent">The original re-encryption event</param>
    /// <param name="serviceName">The name of the service</param>
    /// <param name="isSuccess">Whether the operation was successful</param>
    /// <param name="errorMessage">Error message if operation failed</param>
    /// <param name="cancellationToken">Cancellation token</param>
    private async Task SendAcknowledgment(IServiceScope scope, ReEncryptionCommandEvent reEncryptEvent, string serviceName, bool isSuccess, string? errorMessage = null, CancellationToken cancellationToken = default)
    {
        // The options and the event both carry the same id, saga, tenant, service name and success
        // flag; only the event adds NewKey and ErrorMessage. Because the event comes from a
        // lambda, it is built only when the helper invokes that factory.
        await EncryptionEventRecoveryHelper.SendDataReEncryptionAcknowledgment<DataReEncryptionAcknowledgedEvent>(
            scope,
            new SendDataReEncryptionAcknowledgmentOptions
            {
                EventId = reEncryptEvent.Id,
                SagaId = reEncryptEvent.SagaId,
                TenantId = reEncryptEvent.TenantId,
                IsSuccess = isSuccess,
                ServiceName = serviceName
            },
            () => new DataReEncryptionAcknowledgedEvent
            {
                Id = reEncryptEvent.Id,
                SagaId = reEncryptEvent.SagaId,
                ServiceName = serviceName,
                IsSuccess = isSuccess,
                NewKey = reEncryptEvent.NewKey,
                ErrorMessage = errorMessage,
                TenantId = reEncryptEvent.TenantId
            },
            _eventBusService.PublishDataReEncryptionAcknowledgedEvent,
            cancellationToken);
    }

    /// <summary>
    /// Re-encrypts the credentials inside each snapshot's AccountSnapshot and writes the whole
    /// re-serialized AccountDto to the AccountSnapshot temporary column. Snapshots without an
    /// account snapshot are skipped. When AccountId is null, the snapshot id is used as the id in
    /// ReEncryptSecretOnly's log message.
    /// </summary>
    private static async Task ProcessAccountReEncryption(
        IServiceScope scope,
        ReEncryptAccountScanWorkflowSnapshotsEvent reEncryptEvent,
        WorkflowManagerDbContext dbContext,
        IEnumerable<ScanWorkflowSnapshot> workflowSnapshots,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var aesFactory = scope.ServiceProvider.GetRequiredService<IManagedAesFactory>();

        var cacheServiceFactory = scope.ServiceProvider.GetRequiredService<ICacheServiceFactory>();
        var cacheHashService = cacheServiceFactory.CreateHashService();

        // Re-encrypt account credentials for workflow snapshots
        var newAes = aesFactory.CreateManagedAes(reEncryptEvent.NewKey);
        var oldAes = aesFactory.CreateManagedAes();

        foreach (var workflowSnapshot in workflowSnapshots.Where(workflowSnapshot => workflowSnapshot.AccountSnapshot != null))
        {
            var updatedAccountSnapshot = ReEncryptSecretOnly(
                workflowSnapshot.AccountSnapshot!.Credentials!,
                oldAes,
                newAes,
                workflowSnapshot.AccountId ?? workflowSnapshot.Id);
                
            // The in-memory AccountSnapshot is updated so the serializer emits the new
            // credentials. A null serialization skips the write and the eviction for that snapshot
            // only.
            workflowSnapshot.AccountSnapshot.Credentials = updatedAccountSnapshot;
            var updatedAccountSnapshotJson = JsonParser<AccountDto>.Serialize(workflowSnapshot.AccountSnapshot);
            if (updatedAccountSnapshotJson != null)
            {
                await dbContext.UpdateTemporaryColumnAsync(ScanWorkflowSnapshotsTableName, AccountSnapshotTempColumnName, workflowSnapshot.Id, updatedAccountSnapshotJson, cancellationToken);

                // Invalidate cache immediately after successful update
                await cacheHashService.RemoveCacheItem("ScanWorkflowSnapshots-" + workflowSnapshot.Id, cancellationToken);
                Serilog.Log.Debug("Successfully re-encrypted account credentials and invalidated cache for scan workflow snapshot {SnapshotId}", workflowSnapshot.Id);
            }
        }
    }

    /// <summary>
    /// Re-encrypts credentials that decrypt whole under the old key (as 061 stores a Move's or Copy's
    /// destination account, through 002's CredentialHelper) whole; otherwise decrypts and re-encrypts
    /// ONLY the 'Secret' field within Credentials JSON and returns the updated JSON string.
    /// If credentials are empty or no Secret, returns as-is.
    /// </summary>
    private static string ReEncryptSecretOnly(string credentialsJson, IManagedAes oldAes, IManagedAes newAes, string contextId)
    {
        // Null, empty or whitespace input is returned unchanged, so a null credentials value stays
        // null after assignment by the caller.
        if (string.IsNullOrWhiteSpace(credentialsJson))
        {
            return credentialsJson;
        }

        string? wholeCredentials;
        // The first attempt treats the whole string as a single ciphertext under the current key.
        // Any exception from the decrypt call is taken to mean the value is not encrypted as a
        // whole.
        try
        {
            wholeCredentials = oldAes.DecryptUtf8FromBase64(credentialsJson);
        }
        catch
        {
            wholeCredentials = null;
        }

        // When whole decryption succeeds, the whole plaintext is encrypted with the new key, so
        // the result keeps the same whole-string form.
        if (wholeCredentials != null)
        {
            return newAes.EncryptUtf8ToBase64(wholeCredentials);
        }

        // The fallback treats the credentials as a JSON object with an encrypted Secret field.
        // JsonNode.Parse throws on malformed JSON. Valid JSON that is not an object, such as an
        // array, a string or the literal null, yields null here and is turned into an exception,
        // so the calling handler reports failure.
        var credentials = JsonNode.Parse(credentialsJson) as JsonObject;
        if (credentials == null)
        {
            Serilog.Log.Error("Failed to parse Account {AccountId} credentials; leaving unchanged", contextId);
            throw new InvalidOperationException("Failed to parse Account credentials");
        }

        // A missing Secret property, a JSON null, or an empty or whitespace value returns the
        // original string untouched. For example, {"Id":"a","Secret":""} comes back exactly as
        // passed in.
        var secretBase64 = credentials["Secret"]?.GetValue<string>();
        if (string.IsNullOrWhiteSpace(secretBase64))
        {
            return credentialsJson;
        }

        // Only the Secret value changes: it is decrypted with the current key and encrypted with
        // the new one, and an exception from either call propagates. The object is then
        // re-serialized, so other properties keep their values, but the original whitespace is not
        // kept.
        var plainText = oldAes.DecryptUtf8FromBase64(secretBase64);
        var newBase64 = newAes.EncryptUtf8ToBase64(plainText);
        credentials["Secret"] = newBase64;

        return credentials.ToJsonString();
    }
}
