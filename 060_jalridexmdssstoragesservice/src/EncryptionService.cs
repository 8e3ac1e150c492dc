/*
 * Runs a staged re-encryption of account credentials in three event-driven phases. The re-encrypt
 * handler adds a temporary column, decrypts each account's credentials with the current key,
 * writes them encrypted with the event's new key into that column, and reports the outcome through
 * an acknowledgment event. Promote later copies the temporary column over Credentials and drops
 * it, while rollback clears and drops it, leaving Credentials unchanged. Each handler opens its
 * own DI scope, configures the tenant from the event, and disposes the scope in a finally block.
 * On start, pending acknowledgments are resent before the three subscriptions are registered.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.storages.service;

internal sealed class EncryptionService(
    IServiceScopeFactory serviceScopeFactory,
    IEventBusService eventBusService
  ) : IEncryptionService
{
  /// <summary>
  /// Filter for recovery: only pending acknowledgments whose ServiceName is in this set are resent.
  /// </summary>
  private static readonly HashSet<string> ServiceNames = ["Accounts"];
  private const string AccountsServiceName = "Accounts";
  private const string AccountsTableName = "accounts";
  private const string CredentialsColumnName = "Credentials";
  private const string CredentialsTempColumnName = "Credentials_reencrypted_temp";

  private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
  private readonly IEventBusService _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));

  /// <summary>
  /// Recovery finishes before any subscription is registered, so resent acknowledgments go out
  /// before new re-encrypt, promote or rollback events are handled here.
  /// </summary>
  public async Task OnStarted(CancellationToken cancellationToken = default)
  {
    cancellationToken.ThrowIfCancellationRequested();
    await RecoverAndResendPendingEvents(cancellationToken);
    await _eventBusService.SubscribeToReEncryptAccountsEvent(ReEncryptAccountsEventHandler, cancellationToken);
    await _eventBusService.SubscribeToPromoteAccountsEvent(PromoteAccountsEventHandler, cancellationToken);
    await _eventBusService.SubscribeToRollbackAccountsEvent(RollbackAccountsEventHandler, cancellationToken);
  }

  /// <summary>
  /// The helper receives the publish method as a delegate, the service-name filter and this
  /// service's name; which events count as pending is decided inside the helper.
  /// </summary>
  private async Task RecoverAndResendPendingEvents(CancellationToken cancellationToken)
  {
    await EncryptionEventRecoveryHelper.RecoverAndResendPendingDataReEncryptionAcknowledgedEvents<DataReEncryptionAcknowledgedEvent>(
        _serviceScopeFactory,
        _eventBusService.PublishDataReEncryptionAcknowledgedEvent,
        eventObj => ServiceNames.Contains(eventObj.ServiceName),
        AccountsServiceName,
        cancellationToken);
  }

  internal async Task ReEncryptAccountsEventHandler(ReEncryptAccountsEvent reEncryptEvent, CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();
    // A fresh scope per event gives each event its own DbContext, repositories and tenant
    // settings; the finally block disposes it on every path.
    IServiceScope scope = _serviceScopeFactory.CreateScope();
    try
    {
      // The tenant is set before the DbContext and repository are resolved from the same scope.
      scope.ServiceProvider.GetRequiredService<ITenantProvider>().ConfigureFromEvent(reEncryptEvent);
      var dbContext = scope.ServiceProvider.GetRequiredService<StoragesDbContext>();
      var accountRepository = scope.ServiceProvider.GetRequiredService<IAccountRepository>();
      var accounts = await accountRepository.GetAll(cancellationToken);

      // With no accounts, success is acknowledged and no temporary column is created; a later
      // promote or rollback also finds no accounts and only deletes its event record.
      if (!accounts.Any())
      {
        await SendAcknowledgment(scope, reEncryptEvent, AccountsServiceName, true, null, cancellationToken);
        return;
      }

      // This call sits outside the inner try, so if it throws, neither catch runs, no
      // acknowledgment is sent, and the exception leaves the handler after the scope is disposed.
      await dbContext.AddTemporaryColumnAsync(AccountsTableName, CredentialsTempColumnName, cancellationToken);

      // Cancellation leaves isSuccess false and errorMessage null, so the acknowledgment reports
      // failure without a message; any other exception supplies its Message.
      var isSuccess = false;
      string? errorMessage = null;

      try
      {
        Log.Information("Starting account re-encryption process for saga {SagaId}", reEncryptEvent.SagaId);

        await ProcessAccountReEncryption(scope, reEncryptEvent, dbContext, accounts, cancellationToken);
        isSuccess = true;

        Log.Information("Successfully completed account re-encryption for saga {SagaId}", reEncryptEvent.SagaId);
      }
      catch (OperationCanceledException oce)
      {
        Log.Information(oce, "Account re-encryption operation was cancelled for saga {SagaId}", reEncryptEvent.SagaId);
      }
      catch (Exception e)
      {
        errorMessage = e.Message;
        Log.Error(e, "Failed to re-encrypt accounts for saga {SagaId}", reEncryptEvent.SagaId);
      }

      // Reached after success, cancellation or failure of the re-encryption, so each of those
      // outcomes produces one acknowledgment.
      await SendAcknowledgment(scope, reEncryptEvent, AccountsServiceName, isSuccess, errorMessage, cancellationToken);
    }
    finally
    {
      scope.Dispose();
    }
  }

  /// <summary>
  /// Only the temporary column is written here; Credentials keeps the old ciphertext until promote.
  /// If an account fails partway, rows already processed keep their new values in the temporary
  /// column and their cache entries are already removed.
  /// </summary>
  private static async Task ProcessAccountReEncryption(
      IServiceScope scope,
      ReEncryptAccountsEvent reEncryptEvent,
      StoragesDbContext dbContext,
      IEnumerable<AccountSql> accounts,
      CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();
    var managedAesFactory = scope.ServiceProvider.GetRequiredService<IManagedAesFactory>();
    var cacheFactory = scope.ServiceProvider.GetRequiredService<ICacheServiceFactory>();
    var cacheHashService = cacheFactory.CreateHashService();

    // The new key comes from the event, while the parameterless call yields the instance used to
    // decrypt the current values.
    var newAes = managedAesFactory.CreateManagedAes(reEncryptEvent.NewKey);
    var oldAes = managedAesFactory.CreateManagedAes();

    foreach (var account in accounts)
    {
      var reEncryptedCredentials = ReEncryptCredentials(account.Credentials, oldAes, newAes);
      // Each account's re-encrypted value is written by its Id, one update per account.
      await dbContext.UpdateTemporaryColumnAsync(AccountsTableName, CredentialsTempColumnName, account.Id, reEncryptedCredentials, cancellationToken);
      // The cache key is built from the account Id, for example Id 42 gives "Account-42"; the same
      // format is used again during promote.
      await cacheHashService.RemoveCacheItem($"Account-{account.Id}", cancellationToken);
      Log.Debug("Successfully re-encrypted and invalidated cache for account {AccountId}", account.Id);
    }
  }

  /// <summary>
  /// The whole credentials text is re-encrypted, as 060's account add and import encrypt it whole.
  /// Empty or whitespace credentials are returned unchanged.
  /// </summary>
  private static string ReEncryptCredentials(string credentials, IManagedAes oldAes, IManagedAes newAes)
  {
    if (string.IsNullOrWhiteSpace(credentials))
      return credentials;

    // Decrypts with the old key and immediately encrypts the plaintext with the new key; a
    // decryption error propagates and fails the whole run.
    return newAes.EncryptUtf8ToBase64(oldAes.DecryptUtf8FromBase64(credentials));
  }

  /// <summary>
  /// Promote copies the staged values over Credentials, drops the temporary column, clears account
  /// cache entries and deletes the stored event record. The record is deleted only after these
  /// steps succeed; on cancellation or error it is kept and only a log entry is written.
  /// </summary>
  internal async Task PromoteAccountsEventHandler(PromoteAccountsEvent promoteEvent, CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();
    IServiceScope scope = _serviceScopeFactory.CreateScope();
    try
    {
      scope.ServiceProvider.GetRequiredService<ITenantProvider>().ConfigureFromEvent(promoteEvent);
      var eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();
      var accountRepository = scope.ServiceProvider.GetRequiredService<IAccountRepository>();
      var accounts = await accountRepository.GetAll(cancellationToken);

      if (!accounts.Any())
      {
        // No accounts means nothing was staged, so only the event record is removed.
        await eventsRepository.Delete(promoteEvent.Id, cancellationToken);
        return;
      }

      try
      {
        Log.Information("Starting promote operation for accounts");

        await ProcessAccountPromotion(scope, promoteEvent.TenantId, cancellationToken);
        // A read between staging and promote caches the account again under the old key.
        var cacheHashService = scope.ServiceProvider.GetRequiredService<ICacheServiceFactory>().CreateHashService();
        foreach (var account in accounts)
          await cacheHashService.RemoveCacheItem($"Account-{account.Id}", cancellationToken);
        await eventsRepository.Delete(promoteEvent.Id, cancellationToken);

        Log.Information("Successfully completed promote operation for accounts");
      }
      catch (OperationCanceledException oce)
      {
        Log.Information(oce, "Promote accounts operation was cancelled");
      }
      catch (Exception e)
      {
        Log.Error(e, "Failed to promote accounts");
      }
    }
    finally
    {
      scope.Dispose();
    }
  }

  /// <summary>
  /// Rollback clears and drops the temporary column and leaves Credentials untouched. Unlike
  /// promote, it removes no cache entries. As with promote, the event record is deleted only on
  /// success or when there are no accounts.
  /// </summary>
  internal async Task RollbackAccountsEventHandler(RollbackAccountsEvent rollbackEvent, CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();
    IServiceScope scope = _serviceScopeFactory.CreateScope();
    try
    {
      scope.ServiceProvider.GetRequiredService<ITenantProvider>().ConfigureFromEvent(rollbackEvent);
      var eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();
      var accountRepository = scope.ServiceProvider.GetRequiredService<IAccountRepository>();
      var accounts = await accountRepository.GetAll(cancellationToken);

      if (!accounts.Any())
      {
        await eventsRepository.Delete(rollbackEvent.Id, cancellationToken);
        return;
      }

      try
      {
        Log.Information("Starting rollback operation for accounts");

        await ProcessAccountRollback(scope, rollbackEvent.TenantId, cancellationToken);
        await eventsRepository.Delete(rollbackEvent.Id, cancellationToken);

        Log.Information("Successfully completed rollback operation for accounts");
      }
      catch (OperationCanceledException oce)
      {
        Log.Information(oce, "Rollback accounts operation was cancelled");
      }
      catch (Exception e)
      {
        Log.Error(e, "Failed to rollback accounts");
      }
    }
    finally
    {
      scope.Dispose();
    }
  }

  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(
    Justification = "Requires integration tests with a real PostgreSQL database — raw SQL operations cannot run in a unit test context."
  )]
  private static async Task ProcessAccountPromotion(IServiceScope scope, string tenantId, CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();
    var dbContext = scope.ServiceProvider.GetRequiredService<StoragesDbContext>();
    // Copies the temporary column into Credentials for the given tenant; it must complete before
    // the column is dropped.
    await dbContext.MoveColumnDataAsync(AccountsTableName, CredentialsTempColumnName, CredentialsColumnName, null, tenantId, cancellationToken);
    // Dropping the column afterwards means a later re-encrypt adds it again before writing.
    await dbContext.RemoveTemporaryColumnAsync(AccountsTableName, CredentialsTempColumnName, cancellationToken);
  }

  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(
 Justification = "Requires integration tests with a real PostgreSQL database — raw SQL operations cannot run in a unit test context."
  )]
  private static async Task ProcessAccountRollback(IServiceScope scope, string tenantId, CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();
    var dbContext = scope.ServiceProvider.GetRequiredService<StoragesDbContext>();
    // Values are nulled for the tenant before the column itself is removed.
    await dbContext.NullifyTempColumnAsync(AccountsTableName, CredentialsTempColumnName, tenantId, cancellationToken);
    await dbContext.RemoveTemporaryColumnAsync(AccountsTableName, CredentialsTempColumnName, cancellationToken);
  }

  /// <summary>
  /// Builds the options the helper uses to track the acknowledgment and a factory for the event to
  /// publish. The factory copies Id, SagaId, TenantId and NewKey from the command event and adds
  /// the outcome and error message. Publishing goes through the same event-bus method that recovery
  /// uses.
  /// </summary>
  internal async Task SendAcknowledgment(IServiceScope scope, ReEncryptionCommandEvent reEncryptionEvent, string serviceName, bool isSuccess, string? errorMessage, CancellationToken cancellationToken)
  {
    await EncryptionEventRecoveryHelper.SendDataReEncryptionAcknowledgment<DataReEncryptionAcknowledgedEvent>(scope,
      new SendDataReEncryptionAcknowledgmentOptions()
      {
        EventId = reEncryptionEvent.Id,
        SagaId = reEncryptionEvent.SagaId,
        TenantId = reEncryptionEvent.TenantId,
        IsSuccess = isSuccess,
        ServiceName = serviceName
      },
      () => new DataReEncryptionAcknowledgedEvent()
      {
        Id = reEncryptionEvent.Id,
        SagaId = reEncryptionEvent.SagaId,
        ServiceName = serviceName,
        IsSuccess = isSuccess,
        NewKey = reEncryptionEvent.NewKey,
        ErrorMessage = errorMessage,
        TenantId = reEncryptionEvent.TenantId
      },
      _eventBusService.PublishDataReEncryptionAcknowledgedEvent, cancellationToken);
  }
}
