/*
 * Coordinates a key-rotation saga for three kinds of stored secrets: API key values, refresh token
 * strings and the SSO client secret and identity-provider certificate. OnStarted first resends any
 * pending acknowledgements, then subscribes a handler for each kind of secret to three bus events:
 * re-encrypt, promote and rollback. A re-encrypt handler opens a DI scope, points the tenant
 * provider at the event's tenant, and decrypts each secret with the current cipher. It writes the
 * value, encrypted under the event's NewKey, into a temporary column beside the live one, then
 * publishes an acknowledgement. A later promote event hands that temporary column to
 * MoveColumnDataAsync and then removes it, while a rollback event nulls the temporary column and
 * then removes it.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using Serilog;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Receives its dependencies through a primary constructor; every database, repository and cipher
/// dependency is resolved per event from a fresh scope rather than held here, so handlers share no
/// mutable state.
/// </summary>
internal sealed class EncryptionService(
    IServiceScopeFactory serviceScopeFactory,
    IEventBusService eventBusService) : IEncryptionService
{
    /// <summary>
    /// These service-name constants are the ServiceName stamped on each acknowledgement, and they
    /// are also the members of ServiceNames, so renaming one changes which pending events recovery
    /// picks up.
    /// </summary>
    private const string ApiKeysServiceName = "ApiKeys";
    private const string TokensServiceName = "Tokens";
    /// <summary>
    /// Table and column names are passed as plain strings into the DbContext column helpers, so
    /// they must match the schema exactly.
    /// </summary>
    private const string ApiKeysTableName = "api_keys";
    private const string TokensTableName = "tokens";
    private const string ValueColumnName = "Value";
    private const string TokenStringColumnName = "TokenString";
    /// <summary>
    /// Each temporary column name is the live column name plus a suffix; a re-encrypt handler
    /// writes into it, and the matching promote or rollback handler consumes and removes it.
    /// </summary>
    private const string ValueTempColumnName = "Value_reencrypted_temp";
    private const string TokenStringTempColumnName = "TokenString_reencrypted_temp";
    private const string SsoServiceName = "Sso";
    private const string SsoTableName = "ssoconfigs";
    private const string ClientSecretColumnName = "ClientSecret";
    private const string IdentityProviderCertificateColumnName = "IdentityProviderCertificate";
    private const string ClientSecretTempColumnName = "ClientSecret_reencrypted_temp";
    private const string IdentityProviderCertificateTempColumnName = "IdentityProviderCertificate_reencrypted_temp";
    /// <summary>
    /// Recovery uses this set as a filter: a pending acknowledged event is resent only when its
    /// ServiceName is one of these three values, so a new secret kind added here must also be added
    /// to the set.
    /// </summary>
    private static readonly HashSet<string> ServiceNames = new() { ApiKeysServiceName, TokensServiceName, SsoServiceName };
    /// <summary>
    /// Both injected services are null-checked at construction, so a missing registration fails
    /// when the service is created rather than at the first event.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
    private readonly IEventBusService _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));

    #region Event handlers

    /// <summary>
    /// Entry point at startup; if the token is already cancelled it throws before doing any
    /// recovery or subscribing.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Recovery runs before any subscription, so acknowledgements that were stored but not
        // published are sent before this instance starts taking new re-encrypt events.
        await RecoverAndResendPendingEvents(cancellationToken);

        // Nine subscriptions in total, three per secret kind; each handler opens and disposes its
        // own scope, so the handlers can be registered in any order.
        await _eventBusService.SubscribeToReEncryptApiKeysEvent(ReEncryptApiKeysEventHandler, cancellationToken);
        await _eventBusService.SubscribeToPromoteApiKeysEvent(PromoteApiKeysEventHandler, cancellationToken);
        await _eventBusService.SubscribeToRollbackApiKeysEvent(RollbackApiKeysEventHandler, cancellationToken);

        await _eventBusService.SubscribeToReEncryptTokensEvent(ReEncryptTokensEventHandler, cancellationToken);
        await _eventBusService.SubscribeToPromoteTokensEvent(PromoteTokensEventHandler, cancellationToken);
        await _eventBusService.SubscribeToRollbackTokensEvent(RollbackTokensEventHandler, cancellationToken);

        await _eventBusService.SubscribeToReEncryptSsoEvent(ReEncryptSsoEventHandler, cancellationToken);
        await _eventBusService.SubscribeToPromoteSsoEvent(PromoteSsoEventHandler, cancellationToken);
        await _eventBusService.SubscribeToRollbackSsoEvent(RollbackSsoEventHandler, cancellationToken);
    }

    /// <summary>
    /// Delegates to the shared recovery helper, giving it the scope factory, the bus publish method
    /// to resend with, the ServiceNames filter and the label "IdentityService"; the filter lambda
    /// keeps an event only if its ServiceName is in the set.
    /// </summary>
    private async Task RecoverAndResendPendingEvents(CancellationToken cancellationToken)
        => await EncryptionEventRecoveryHelper.RecoverAndResendPendingDataReEncryptionAcknowledgedEvents<DataReEncryptionAcknowledgedEvent>(
            _serviceScopeFactory,
            _eventBusService.PublishDataReEncryptionAcknowledgedEvent,
            eventObj => ServiceNames.Contains(eventObj.ServiceName),
            "IdentityService",
            cancellationToken);

    /// <summary>
    /// Re-encrypts every refresh token for one tenant into a temporary column and always ends with
    /// an acknowledgement, unless an exception escapes before the inner try.
    /// </summary>
    private async Task ReEncryptTokensEventHandler(ReEncryptTokensEvent reEncryptEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The scope is created by hand and disposed in the finally block, so the tenant setting
        // and the scoped DbContext live exactly as long as this one event.
        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            // The tenant must be set from the event before any repository or DbContext is
            // resolved, so that reads and writes target that event's tenant.
            scope.ServiceProvider.GetRequiredService<ITenantProvider>()
                .ConfigureFromEvent(reEncryptEvent);

            var dbContext = scope.ServiceProvider.GetRequiredService<IdentityDbContext>();
            var tokenRepo = scope.ServiceProvider.GetRequiredService<IRefreshTokenRepository>();

            var tokens = await tokenRepo.GetAll(cancellationToken);

            // With no tokens, no temporary column is created and a success acknowledgement goes
            // out at once, so the saga can advance for empty tenants.
            if (!tokens.Any())
            {
                await SendAcknowledgment(scope, reEncryptEvent, isSuccess: true, errorMessage: null, serviceName: TokensServiceName, cancellationToken: cancellationToken);
                return;
            }

            // This call is outside the inner try, so if it throws, the exception leaves the method
            // after the scope is disposed and no acknowledgement is sent.
            await dbContext.AddTemporaryColumnAsync(TokensTableName, TokenStringTempColumnName, cancellationToken);

            // isSuccess stays false unless ProcessTokensReEncryption returns normally; for
            // example, if the second of three tokens throws, the flag is still false and
            // errorMessage holds that exception's message.
            bool isSuccess = false;
            string? errorMessage = null;
            try
            {
                Log.Information("Starting Tokens re-encryption process for saga {SagaId}", reEncryptEvent.SagaId);
                await ProcessTokensReEncryption(scope, reEncryptEvent, dbContext, tokens, cancellationToken);
                isSuccess = true;
                Log.Information("Successfully completed Tokens re-encryption for saga {SagaId}", reEncryptEvent.SagaId);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                errorMessage = ex.Message;
                Log.Error(ex, "Failed to re-encrypt Tokens for saga {SagaId}", reEncryptEvent.SagaId);
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, "Tokens re-encryption operation was cancelled for saga {SagaId}", reEncryptEvent.SagaId);
            }

            // The acknowledgement always carries the outcome reached above; the same cancellation
            // token is passed on, so a cancelled run still tries to send it.
            await SendAcknowledgment(scope, reEncryptEvent, isSuccess, errorMessage, TokensServiceName, cancellationToken);
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Builds the new cipher from the event's NewKey and the old cipher from the factory's default,
    /// once each, and then processes the tokens one by one.
    /// </summary>
    private static async Task ProcessTokensReEncryption(IServiceScope scope,
        ReEncryptTokensEvent reEncryptEvent,
        IdentityDbContext dbContext,
        IEnumerable<AuthToken> tokens,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var aesFactory = scope.ServiceProvider.GetRequiredService<IManagedAesFactory>();
        var newAes = aesFactory.CreateManagedAes(reEncryptEvent.NewKey);
        var oldAes = aesFactory.CreateManagedAes();

        // Each row is written separately by Id, with no batching; if the loop throws partway
        // through, the temporary values already written for earlier tokens stay in place until a
        // rollback or promote event acts on them.
        foreach (var token in tokens)
        {
            // Decryption falls back to the raw string, so a token the old cipher rejects is still
            // re-encrypted as though it were plain text rather than failing the run.
            var decryptedToken = TryDecryptToken(oldAes, token);
            var reEncryptedToken = newAes.EncryptUtf8ToBase64(decryptedToken);

            await dbContext.UpdateTemporaryColumnAsync(
                TokensTableName, TokenStringTempColumnName,
                token.Id, reEncryptedToken, cancellationToken);
        }
    }

    /// <summary>
    /// Same flow as the token handler, but for API keys, writing into the api_keys temporary column
    /// and acknowledging under the ApiKeys service name.
    /// </summary>
    private async Task ReEncryptApiKeysEventHandler(ReEncryptApiKeysEvent reEncryptEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>()
                .ConfigureFromEvent(reEncryptEvent);

            var dbContext = scope.ServiceProvider.GetRequiredService<IdentityDbContext>();
            var apiKeyRepo = scope.ServiceProvider.GetRequiredService<IApiKeyRepository>();

            var apiKeys = await apiKeyRepo.GetAll(cancellationToken);

            // An empty key list is acknowledged as success without creating the temporary column.
            if (!apiKeys.Any())
            {
                await SendAcknowledgment(scope, reEncryptEvent, isSuccess: true, errorMessage: null, serviceName: ApiKeysServiceName, cancellationToken: cancellationToken);
                return;
            }

            // As with tokens, a failure here happens before the inner try, so it escapes without
            // an acknowledgement; the finally block still disposes the scope.
            await dbContext.AddTemporaryColumnAsync(ApiKeysTableName, ValueTempColumnName, cancellationToken);

            bool isSuccess = false;
            string? errorMessage = null;
            try
            {
                Log.Information("Starting API Keys re-encryption process for saga {SagaId}", reEncryptEvent.SagaId);
                await ProcessApiKeysReEncryption(scope, reEncryptEvent, dbContext, apiKeys, cancellationToken);
                isSuccess = true;
                Log.Information("Successfully completed API Keys re-encryption for saga {SagaId}", reEncryptEvent.SagaId);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                errorMessage = ex.Message;
                Log.Error(ex, "Failed to re-encrypt API Keys for saga {SagaId}", reEncryptEvent.SagaId);
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, "API Keys re-encryption operation was cancelled for saga {SagaId}", reEncryptEvent.SagaId);
            }

            // The acknowledgement runs after both catch blocks, so success, failure and
            // cancellation all report back to the saga.
            await SendAcknowledgment(scope, reEncryptEvent, isSuccess, errorMessage, ApiKeysServiceName, cancellationToken);
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Only the new cipher is built up front; unlike tokens, the current cipher is resolved inside
    /// TryDecryptApiKey for each key.
    /// </summary>
    private static async Task ProcessApiKeysReEncryption(IServiceScope scope,
        ReEncryptApiKeysEvent reEncryptEvent,
        IdentityDbContext dbContext,
        IEnumerable<ApiKey> apiKeys,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var aesFactory = scope.ServiceProvider.GetRequiredService<IManagedAesFactory>();
        var newAes = aesFactory.CreateManagedAes(reEncryptEvent.NewKey);

        foreach (var apiKey in apiKeys)
        {
            // If neither cipher can decrypt a key, the exception leaves this loop and fails the
            // whole run, unlike tokens, which fall back to plain text.
            var decryptedApiKey = TryDecryptApiKey(scope, apiKey);
            var reEncryptedApiKey = newAes.EncryptUtf8ToBase64(decryptedApiKey);

            await dbContext.UpdateTemporaryColumnAsync(
                ApiKeysTableName, ValueTempColumnName,
                apiKey.Id, reEncryptedApiKey, cancellationToken);
        }
    }

    private static string TryDecryptApiKey(IServiceScope scope, ApiKey apiKey)
    {
        try
        {
            var aesFactory = scope.ServiceProvider.GetRequiredService<IManagedAesFactory>();
            var currentAes = aesFactory.CreateManagedAes();
            var decryptedApiKey = currentAes.DecryptUtf8FromBase64(apiKey.Value);
            return decryptedApiKey;
        }
        catch (InvalidOperationException)
        {
            // The factory is resolved again inside the catch because the variable from the try
            // block is out of scope here.
            var aesFactory = scope.ServiceProvider.GetRequiredService<IManagedAesFactory>();
            var obfuscatedAes = aesFactory.CreateManagedAesUsingObfuscatedKey();
            var decryptedApiKey = obfuscatedAes.DecryptUtf8FromBase64(apiKey.Value);
            return decryptedApiKey;
        }
    }

    /// <summary>
    /// Uses the cipher its caller already built; on InvalidOperationException it logs at debug
    /// level and returns the stored string unchanged, so the caller encrypts that raw value.
    /// </summary>
    private static string TryDecryptToken(IManagedAes oldAes, AuthToken token)
    {
        try
        {
            var decryptedToken = oldAes.DecryptUtf8FromBase64(token.TokenString);
            return decryptedToken;
        }
        catch (InvalidOperationException ex)
        {
            Log.Debug(ex, "Token {TokenId} appears to be unencrypted, treating as plain text", token.Id);
            return token.TokenString;
        }
    }

    /// <summary>
    /// Promote for API keys: after a successful promotion the stored event record is deleted, and
    /// on failure or cancellation the record is left in the events repository and only a log entry
    /// is written.
    /// </summary>
    internal async Task PromoteApiKeysEventHandler(PromoteApiKeysEvent promoteEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>()
                .ConfigureFromEvent(promoteEvent);

            var eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();
            var apiKeyRepo = scope.ServiceProvider.GetRequiredService<IApiKeyRepository>();

            var apiKeys = await apiKeyRepo.GetAll(cancellationToken);

            // With no keys, the re-encrypt step created no temporary column, so there is nothing
            // to move and only the event record is deleted.
            if (!apiKeys.Any())
            {
                await eventsRepository.Delete(promoteEvent.Id, cancellationToken);
                return;
            }

            try
            {
                Log.Information("Starting promote operation for API keys");

                // The event record is deleted only after the promotion call returns, so a throw
                // from the column helpers leaves the record behind.
                await ProcessApiKeysPromotion(scope, promoteEvent.TenantId, cancellationToken);
                await eventsRepository.Delete(promoteEvent.Id, cancellationToken);

                Log.Information("Successfully completed promote operation for API keys");
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Error(ex, "Failed to promote API keys");
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, "Promote API keys operation was cancelled");
            }
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Promote for tokens, with the same rules: an empty tenant deletes the event only, a success
    /// deletes it after the column work, and a failure keeps it.
    /// </summary>
    internal async Task PromoteTokensEventHandler(PromoteTokensEvent promoteEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>()
                .ConfigureFromEvent(promoteEvent);

            var eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();
            var tokenRepo = scope.ServiceProvider.GetRequiredService<IRefreshTokenRepository>();

            // The token list is read here only to decide whether a temporary column can exist; the
            // tokens themselves are not used.
            var tokens = await tokenRepo.GetAll(cancellationToken);

            if (!tokens.Any())
            {
                await eventsRepository.Delete(promoteEvent.Id, cancellationToken);
                return;
            }

            try
            {
                Log.Information("Starting promote operation for Tokens");

                await ProcessTokensPromotion(scope, promoteEvent.TenantId, cancellationToken);
                await eventsRepository.Delete(promoteEvent.Id, cancellationToken);

                Log.Information("Successfully completed promote operation for Tokens");
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Error(ex, "Failed to promote Tokens");
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, "Promote Tokens operation was cancelled");
            }
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Rollback for API keys mirrors promote, but nulls and removes the temporary column instead of
    /// moving its data, leaving the live Value column untouched.
    /// </summary>
    internal async Task RollbackApiKeysEventHandler(RollbackApiKeysEvent rollbackEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>()
                .ConfigureFromEvent(rollbackEvent);

            var eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();
            var apiKeyRepo = scope.ServiceProvider.GetRequiredService<IApiKeyRepository>();

            // The emptiness check matches the re-encrypt handler's, so a tenant that had no keys
            // then, and so no temporary column, is not asked to drop one.
            var apiKeys = await apiKeyRepo.GetAll(cancellationToken);

            if (!apiKeys.Any())
            {
                await eventsRepository.Delete(rollbackEvent.Id, cancellationToken);
                return;
            }

            try
            {
                Log.Information("Starting rollback operation for API keys");

                await ProcessApiKeysRollback(scope, rollbackEvent.TenantId, cancellationToken);
                await eventsRepository.Delete(rollbackEvent.Id, cancellationToken);

                Log.Information("Successfully completed rollback operation for API keys");
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Error(ex, "Failed to rollback API keys");
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, "Rollback API keys operation was cancelled");
            }
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Rollback for tokens mirrors the API key rollback, using the tokens table and the TokenString
    /// temporary column.
    /// </summary>
    internal async Task RollbackTokensEventHandler(RollbackTokensEvent rollbackEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>()
                .ConfigureFromEvent(rollbackEvent);

            var eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();
            var tokenRepo = scope.ServiceProvider.GetRequiredService<IRefreshTokenRepository>();

            // The token list is loaded only for the emptiness check that decides whether any
            // column work is done.
            var tokens = await tokenRepo.GetAll(cancellationToken);

            if (!tokens.Any())
            {
                await eventsRepository.Delete(rollbackEvent.Id, cancellationToken);
                return;
            }

            try
            {
                Log.Information("Starting rollback operation for Tokens");

                await ProcessTokensRollback(scope, rollbackEvent.TenantId, cancellationToken);
                await eventsRepository.Delete(rollbackEvent.Id, cancellationToken);

                Log.Information("Successfully completed rollback operation for Tokens");
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Error(ex, "Failed to rollback Tokens");
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, "Rollback Tokens operation was cancelled");
            }
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Passes the temporary column, the live Value column, a null argument and the tenant id to
    /// MoveColumnDataAsync, then removes the temporary column; the removal is awaited only after
    /// the move returns.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Requires integration tests with a real PostgreSQL database — raw SQL operations cannot run in a unit test context.")]
    private static async Task ProcessApiKeysPromotion(IServiceScope scope, string tenantId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var identityDbContext = scope.ServiceProvider.GetRequiredService<IdentityDbContext>();
        await identityDbContext.MoveColumnDataAsync(ApiKeysTableName, ValueTempColumnName, ValueColumnName, null, tenantId, cancellationToken);
        await identityDbContext.RemoveTemporaryColumnAsync(ApiKeysTableName, ValueTempColumnName, cancellationToken);
    }

    /// <summary>
    /// Same two calls as the API key promotion, applied to the tokens table and the TokenString
    /// columns.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Requires integration tests with a real PostgreSQL database — raw SQL operations cannot run in a unit test context.")]
    private static async Task ProcessTokensPromotion(IServiceScope scope, string tenantId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var dbContext = scope.ServiceProvider.GetRequiredService<IdentityDbContext>();
        await dbContext.MoveColumnDataAsync(TokensTableName, TokenStringTempColumnName, TokenStringColumnName, null, tenantId, cancellationToken);
        await dbContext.RemoveTemporaryColumnAsync(TokensTableName, TokenStringTempColumnName, cancellationToken);
    }

    /// <summary>
    /// Nulls the tenant's values in the temporary column before removing it; the live column is
    /// never written on this path.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Requires integration tests with a real PostgreSQL database — raw SQL operations cannot run in a unit test context.")]
    private static async Task ProcessApiKeysRollback(IServiceScope scope, string tenantId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var dbContext = scope.ServiceProvider.GetRequiredService<IdentityDbContext>();
        await dbContext.NullifyTempColumnAsync(ApiKeysTableName, ValueTempColumnName, tenantId, cancellationToken);
        await dbContext.RemoveTemporaryColumnAsync(ApiKeysTableName, ValueTempColumnName, cancellationToken);
    }

    /// <summary>
    /// Same two calls as the API key rollback, for the tokens table's temporary column.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Requires integration tests with a real PostgreSQL database — raw SQL operations cannot run in a unit test context.")]
    private static async Task ProcessTokensRollback(IServiceScope scope, string tenantId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var dbContext = scope.ServiceProvider.GetRequiredService<IdentityDbContext>();
        await dbContext.NullifyTempColumnAsync(TokensTableName, TokenStringTempColumnName, tenantId, cancellationToken);
        await dbContext.RemoveTemporaryColumnAsync(TokensTableName, TokenStringTempColumnName, cancellationToken);
    }

    #endregion Event handlers

    #region Sso helper methods

    /// <summary>
    /// Re-encrypt for the tenant's single SSO configuration, taken with GetFirst; each of its two
    /// secrets gets its own temporary column, created only when that secret is non-blank.
    /// </summary>
    internal async Task ReEncryptSsoEventHandler(ReEncryptSsoEvent reEncryptEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>()
                .ConfigureFromEvent(reEncryptEvent);

            var ssoConfigRepository = scope.ServiceProvider.GetRequiredService<ISsoConfigRepository>();
            // SSO work uses CommonDbContext, while API keys and tokens use IdentityDbContext, so
            // the ssoconfigs table is reached through a different context.
            var dbContext = scope.ServiceProvider.GetRequiredService<CommonDbContext>();

            var ssoConfig = await ssoConfigRepository.GetFirst(cancellationToken);

            // A missing configuration is acknowledged as success right away, with no temporary
            // columns created.
            if (ssoConfig is null)
            {
                await SendAcknowledgment(scope, reEncryptEvent, isSuccess: true, errorMessage: null, serviceName: SsoServiceName, cancellationToken: cancellationToken);
                return;
            }

            // A temporary column is added for each secret only if that secret has text; a
            // configuration with only a client secret gets only the ClientSecret temporary column.
            if (!string.IsNullOrWhiteSpace(ssoConfig?.ClientSecret))
            {
                await dbContext.AddTemporaryColumnAsync(SsoTableName, ClientSecretTempColumnName, cancellationToken);
            }

            if (!string.IsNullOrWhiteSpace(ssoConfig?.IdentityProviderCertificate))
            {
                await dbContext.AddTemporaryColumnAsync(SsoTableName, IdentityProviderCertificateTempColumnName, cancellationToken);
            }

            bool isSuccess = false;
            string? errorMessage = null;
            try
            {
                Log.Information("Starting SSO re-encryption process for saga {SagaId}", reEncryptEvent.SagaId);
                // Both column-creation calls above are outside this try, so a failure there
                // propagates without an acknowledgement.
                await ProcessSsoReEncryption(scope, reEncryptEvent, dbContext, ssoConfig!, cancellationToken);
                isSuccess = true;
                Log.Information("Successfully completed SSO re-encryption for saga {SagaId}", reEncryptEvent.SagaId);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                errorMessage = ex.Message;
                Log.Error(ex, "Failed to re-encrypt SSO for saga {SagaId}", reEncryptEvent.SagaId);
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, "SSO re-encryption operation was cancelled for saga {SagaId}", reEncryptEvent.SagaId);
            }

            await SendAcknowledgment(scope, reEncryptEvent, isSuccess, errorMessage, SsoServiceName, cancellationToken);
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Encrypts each non-blank secret under the new key and writes it by the configuration's Id;
    /// blank secrets are skipped, which matches the temporary columns created by the handler.
    /// </summary>
    private static async Task ProcessSsoReEncryption(IServiceScope scope,
        ReEncryptSsoEvent reEncryptEvent,
        CommonDbContext dbContext,
        SsoConfig ssoConfig,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var aesFactory = scope.ServiceProvider.GetRequiredService<IManagedAesFactory>();
        var newAes = aesFactory.CreateManagedAes(reEncryptEvent.NewKey);

        // The same blank checks as the handler keep these writes aimed only at temporary columns
        // that were created.
        if (!string.IsNullOrWhiteSpace(ssoConfig.ClientSecret))
        {
            var decryptedClientSecret = TryDecryptClientSecret(scope, ssoConfig);
            var reEncryptedClientSecret = newAes.EncryptUtf8ToBase64(decryptedClientSecret);

            await dbContext.UpdateTemporaryColumnAsync(
                SsoTableName, ClientSecretTempColumnName,
                ssoConfig.Id, reEncryptedClientSecret, cancellationToken);
        }

        // The certificate is handled independently of the client secret, so a configuration
        // holding only a certificate still goes through this branch.
        if (!string.IsNullOrWhiteSpace(ssoConfig.IdentityProviderCertificate))
        {
            var decryptedIdentityProviderCertificate = TryDecryptIdentityProviderCertificate(scope, ssoConfig);
            var reEncryptedCertificate = newAes.EncryptUtf8ToBase64(decryptedIdentityProviderCertificate);

            await dbContext.UpdateTemporaryColumnAsync(
                SsoTableName, IdentityProviderCertificateTempColumnName,
                ssoConfig.Id, reEncryptedCertificate, cancellationToken);
        }
    }

    /// <summary>
    /// The same two-step decryption as API keys: the default cipher first, then the fallback cipher
    /// only on InvalidOperationException; other exception types propagate.
    /// </summary>
    private static string TryDecryptClientSecret(IServiceScope scope, SsoConfig ssoConfig)
    {
        var aesFactory = scope.ServiceProvider.GetRequiredService<IManagedAesFactory>();

        try
        {
            var currentAes = aesFactory.CreateManagedAes();
            var decryptedClientSecret = currentAes.DecryptUtf8FromBase64(ssoConfig.ClientSecret);
            return decryptedClientSecret;
        }
        catch (InvalidOperationException)
        {
            var obfuscatedAes = aesFactory.CreateManagedAesUsingObfuscatedKey();
            var decryptedClientSecret = obfuscatedAes.DecryptUtf8FromBase64(ssoConfig.ClientSecret);
            return decryptedClientSecret;
        }
    }

    /// <summary>
    /// Identical fallback logic applied to the certificate field; a failure with both ciphers
    /// surfaces as a failed re-encrypt acknowledgement.
    /// </summary>
    private static string TryDecryptIdentityProviderCertificate(IServiceScope scope, SsoConfig ssoConfig)
    {
        var aesFactory = scope.ServiceProvider.GetRequiredService<IManagedAesFactory>();

        try
        {
            var currentAes = aesFactory.CreateManagedAes();
            var decryptedCert = currentAes.DecryptUtf8FromBase64(ssoConfig.IdentityProviderCertificate);
            return decryptedCert;
        }
        catch (InvalidOperationException)
        {
            var obfuscatedAes = aesFactory.CreateManagedAesUsingObfuscatedKey();
            var decryptedCert = obfuscatedAes.DecryptUtf8FromBase64(ssoConfig.IdentityProviderCertificate);
            return decryptedCert;
        }
    }

    /// <summary>
    /// Promote for SSO; the configuration is read here for the emptiness test and read again inside
    /// ProcessSsoPromotion to decide which columns to move.
    /// </summary>
    internal async Task PromoteSsoEventHandler(PromoteSsoEvent promoteEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>()
                .ConfigureFromEvent(promoteEvent);

            var ssoConfigRepository = scope.ServiceProvider.GetRequiredService<ISsoConfigRepository>();
            var eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();

            var ssoConfig = await ssoConfigRepository.GetFirst(cancellationToken);

            // The event record is deleted with no column work when there is no configuration or
            // both secrets are blank, since no temporary column would have been created for it.
            if (string.IsNullOrWhiteSpace(ssoConfig?.ClientSecret) && string.IsNullOrWhiteSpace(ssoConfig?.IdentityProviderCertificate))
            {
                await eventsRepository.Delete(promoteEvent.Id, cancellationToken);
                return;
            }

            // As with the other promote handlers, the event record survives any failure or
            // cancellation in the promotion step.
            try
            {
                Log.Information("Starting promote operation for SSO configuration");

                await ProcessSsoPromotion(scope, promoteEvent.TenantId, cancellationToken);
                await eventsRepository.Delete(promoteEvent.Id, cancellationToken);

                Log.Information("Successfully completed promote operation for SSO configuration");
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Error(ex, "Failed to promote SSO configuration");
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, "Promote SSO operation was cancelled");
            }
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Rollback for SSO follows the same emptiness rule as promote, then hands over to
    /// ProcessSsoRollback.
    /// </summary>
    internal async Task RollbackSsoEventHandler(RollbackSsoEvent rollbackEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scope = _serviceScopeFactory.CreateScope();
        try
        {
            scope.ServiceProvider.GetRequiredService<ITenantProvider>()
                .ConfigureFromEvent(rollbackEvent);

            var eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();
            var ssoConfigRepository = scope.ServiceProvider.GetRequiredService<ISsoConfigRepository>();

            // Reads the configuration only to decide whether there is any SSO column work to roll
            // back.
            var ssoConfig = await ssoConfigRepository.GetFirst(cancellationToken);

            if (string.IsNullOrWhiteSpace(ssoConfig?.ClientSecret) && string.IsNullOrWhiteSpace(ssoConfig?.IdentityProviderCertificate))
            {
                await eventsRepository.Delete(rollbackEvent.Id, cancellationToken);
                return;
            }

            try
            {
                Log.Information("Starting rollback operation for SSO configuration");

                await ProcessSsoRollback(scope, rollbackEvent.TenantId, cancellationToken);
                await eventsRepository.Delete(rollbackEvent.Id, cancellationToken);

                Log.Information("Successfully completed rollback operation for SSO configuration");
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Error(ex, "Failed to rollback SSO configuration");
            }
            catch (OperationCanceledException ex)
            {
                Log.Information(ex, "Rollback SSO operation was cancelled");
            }
        }
        finally
        {
            scope.Dispose();
        }
    }

    /// <summary>
    /// Moves and removes each temporary column only when the matching live secret is currently
    /// non-blank; the certificate is handled before the client secret.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Requires integration tests with a real PostgreSQL database — raw SQL operations cannot run in a unit test context.")]
    private static async Task ProcessSsoPromotion(IServiceScope scope, string tenantId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var dbContext = scope.ServiceProvider.GetRequiredService<CommonDbContext>();
        var ssoConfigRepository = scope.ServiceProvider.GetRequiredService<ISsoConfigRepository>();
        var ssoConfig = await ssoConfigRepository.GetFirst(cancellationToken);

        // The test reads the live column again at promote time, so a secret cleared between
        // re-encrypt and promote skips its move and its removal.
        if (!string.IsNullOrWhiteSpace(ssoConfig?.IdentityProviderCertificate))
        {
            await dbContext.MoveColumnDataAsync(SsoTableName, IdentityProviderCertificateTempColumnName, IdentityProviderCertificateColumnName, null, tenantId, cancellationToken);
            await dbContext.RemoveTemporaryColumnAsync(SsoTableName, IdentityProviderCertificateTempColumnName, cancellationToken);
        }

        if (!string.IsNullOrWhiteSpace(ssoConfig?.ClientSecret))
        {
            await dbContext.MoveColumnDataAsync(SsoTableName, ClientSecretTempColumnName, ClientSecretColumnName, null, tenantId, cancellationToken);
            await dbContext.RemoveTemporaryColumnAsync(SsoTableName, ClientSecretTempColumnName, cancellationToken);
        }
    }

    /// <summary>
    /// Nulls and removes each temporary column whose live secret is non-blank, handling the client
    /// secret first and then the certificate.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Requires integration tests with a real PostgreSQL database — raw SQL operations cannot run in a unit test context.")]
    private static async Task ProcessSsoRollback(IServiceScope scope, string tenantId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var dbContext = scope.ServiceProvider.GetRequiredService<CommonDbContext>();
        var ssoConfigRepository = scope.ServiceProvider.GetRequiredService<ISsoConfigRepository>();
        var ssoConfig = await ssoConfigRepository.GetFirst(cancellationToken);

        if (!string.IsNullOrWhiteSpace(ssoConfig?.ClientSecret))
        {
            await dbContext.NullifyTempColumnAsync(SsoTableName, ClientSecretTempColumnName, tenantId, cancellationToken);
            await dbContext.RemoveTemporaryColumnAsync(SsoTableName, ClientSecretTempColumnName, cancellationToken);
        }

        if (!string.IsNullOrWhiteSpace(ssoConfig?.IdentityProviderCertificate))
        {
            await dbContext.NullifyTempColumnAsync(SsoTableName, IdentityProviderCertificateTempColumnName, tenantId, cancellationToken);
            await dbContext.RemoveTemporaryColumnAsync(SsoTableName, IdentityProviderCertificateTempColumnName, cancellationToken);
        }
    }

    #endregion Sso helper methods

    /// <summary>
    /// Sends an acknowledgment event after processing a re-encryption request.
    /// </summary>
    internal async Task SendAcknowledgment(
        IServiceScope scope,
        ReEncryptionCommandEvent reEncryptEvent,
        bool isSuccess,
        string? errorMessage,
        string serviceName,
        CancellationToken cancellationToken)
    {
        // Passes the shared helper two things: options describing the acknowledgement to store,
        // and a factory for the bus event to publish. Only the factory's event carries NewKey and
        // ErrorMessage. The helper is also given the publish method that recovery uses on startup.
        await EncryptionEventRecoveryHelper.SendDataReEncryptionAcknowledgment(
            scope,
            new SendDataReEncryptionAcknowledgmentOptions
            {
                EventId = reEncryptEvent.Id,
                SagaId = reEncryptEvent.SagaId,
                TenantId = reEncryptEvent.TenantId,
                IsSuccess = isSuccess,
                ServiceName = serviceName,
            },
            () => new DataReEncryptionAcknowledgedEvent
            {
                Id = reEncryptEvent.Id,
                SagaId = reEncryptEvent.SagaId,
                ServiceName = serviceName,
                IsSuccess = isSuccess,
                NewKey = reEncryptEvent.NewKey,
                ErrorMessage = errorMessage,
                TenantId = reEncryptEvent.TenantId,
            },
            _eventBusService.PublishDataReEncryptionAcknowledgedEvent,
            cancellationToken);
    }
}
