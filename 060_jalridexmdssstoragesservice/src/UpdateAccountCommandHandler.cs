/*
 * Updates a stored account and keeps its storages in step. Handle loads the existing row and
 * refuses a name another account uses. It validates any new credentials over an RPC event and
 * stores the processed result. For AWS SDK accounts, it checks that their S3-type storages still
 * work as workflow destinations. Only then does it write the row and refresh the account cache. It
 * then either marks dependent storages not tested and requests a retest, or just moves them to the
 * autodiscovery group. Last, it publishes an account-updated event and logs.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.caching;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using Serilog;
using System.Diagnostics.CodeAnalysis;


namespace jalridex.mdss.storages.service;

internal sealed partial class UpdateAccountCommandHandler(IAccountRepository accountRepository, IStorageRepository storageRepository,
    IAccountLogService accountLogService, ICachedProviderFactory cachedProviderFactory, IEventBusService eventBusService,
    IServiceScopeFactory serviceScopeFactory, IMediator mediator, IEventBusTenantProvider eventBusTenantProvider) : IRequestHandler<UpdateAccountCommandRequest, UpdateAccountCommandResponse>
{
    private IAccountRepository _accountRepository = accountRepository;
    private IStorageRepository _storageRepository = storageRepository;
    private IAccountLogService _accountLogService = accountLogService;
    private IEventBusService _eventBusService = eventBusService;
    private IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;
    private IMediator _mediator = mediator;
    private IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;

    /// <summary>
    /// Both cache providers come from the same factory; a null factory throws ArgumentNullException
    /// while the handler is constructed.
    /// </summary>
    private readonly ICachedProvider<NewStorage> _storageCachedProvider = cachedProviderFactory?.CreateStorageCachedProvider() 
                                                                          ?? throw new ArgumentNullException(nameof(cachedProviderFactory));
    private readonly ICachedProvider<AccountDto> _accountCachedProvider = cachedProviderFactory?.CreateAccountCachedProvider() 
                                                                          ?? throw new ArgumentNullException(nameof(cachedProviderFactory));

    public async Task<UpdateAccountCommandResponse> Handle(UpdateAccountCommandRequest updateAccountRequest, CancellationToken cancellationToken)
    {
        // Outside the try, so a token cancelled before the call throws to the caller rather than
        // returning the cancelled response.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // Later steps take the Id and existing values from this row, so nothing continues
            // without it.
            var oldAccountSql = await _accountRepository.GetById(updateAccountRequest.AccountId, cancellationToken);

            // Return error response if old account is NOT found in database
            // Could be that the account was deleted in the meantime
            if (oldAccountSql == null)
            {
                return CreateErrorResponse(HandlerResponse.ResultType.NotFound,
                    "REST_API_MSG_FAILED_TO_UPDATE_ACCOUNT_NOT_FOUND",
                    "Unable to update account. The requested account was not found in the database");
            }

            // Return error response if account with same name already exists
            var accountWithSameNameResponse = await CheckAccountWithSameName(updateAccountRequest, oldAccountSql, cancellationToken);
            // A non-null response means another account holds the name; null lets the update go
            // on.
            if (accountWithSameNameResponse != null)
                return accountWithSameNameResponse;

            // If we have read-only permissions, we do not need to verify the credentials
            if (VerifyCredentialsAndVendor(updateAccountRequest))
            {
                // Reached only when VerifyCredentialsAndVendor passed, which is what lets
                // CreateValidateCredentialsEvent read ProtocolType.Value and VendorType.Value
                // without throwing.
                var validateCredentialsResponse = await _eventBusService.PublishValidateCredentialsRpcEvent(CreateValidateCredentialsEvent(updateAccountRequest), cancellationToken);

                // Return error response if the credentials could not be validated
                if (validateCredentialsResponse.Result != RpcResponse.ResultType.Ok || validateCredentialsResponse.Credentials == null)
                {
                    // A non-Ok result and an Ok result lacking credentials both return the RPC's
                    // own key and message, so the caller sees why validation failed.
                    return CreateErrorResponse(HandlerResponse.ResultType.InternalServerError, validateCredentialsResponse.ResponseKey, validateCredentialsResponse.ResponseMessage);
                }

                // The validated credentials, not the submitted ones, pass through CredentialHelper
                // with the Create action and current tenant, and replace the request's value so
                // CreateUpdateAccount builds the row from them.
                string validatedCredentials = CredentialHelper.ProcessCredentials(validateCredentialsResponse.Credentials,
                    _serviceScopeFactory, CredentialAction.Create, _eventBusTenantProvider.TenantId);
                updateAccountRequest.AccountInformation.Credentials = validatedCredentials;
            }

            // Create account and compare if there are any differences before we update
            var newAccountSql = AccountsHelper.CreateUpdateAccount(updateAccountRequest, oldAccountSql);

            // Test if account works with autodiscovery workflows
            var testResponse = await TestWorkflows(newAccountSql, cancellationToken);
            // Message false means one storage failed workflow validation; Error then carries its
            // result, key, message and parameters.
            if(testResponse.Message == false)
            {
                return testResponse.Error;
            }

            // Cached entry of the old account, we need this to check what values got changed
            var oldAccountDto = await _accountCachedProvider.GetById(oldAccountSql.Id, cancellationToken);

            // The cached old value is read above, before this write; read afterwards, a cache miss
            // would load the new row and the comparison would find no change. A false result stops
            // before any cache or storage change.
            if (!await _accountRepository.Update(oldAccountSql.Id, AccountUpdateDefinitions.Update(newAccountSql), cancellationToken))
            {
                return CreateErrorResponse(
                    HandlerResponse.ResultType.InternalServerError,
                    "REST_API_MSG_UPDATE_STORAGE_FAILED_CANNOT_UPDATE_DB_ENTRY",
                    "Unable to update storage. There was a problem with the database");
            }

            // The old entry is dropped first, so the new one is read from the saved row
            await _accountCachedProvider.InvalidateEntry(newAccountSql.Id, cancellationToken);
            var newAccountDto = await _accountCachedProvider.GetById(newAccountSql.Id, cancellationToken);

            // Compares the cached values from before and after the write to choose between a full
            // retest and a group-only change for each of the account's storages.
            await UpdateAccountReTestStorages(oldAccountDto, newAccountDto, cancellationToken);

            // Notification to inform autodiscovery
            await _eventBusService.PublishAccountUpdatedEvent(new AccountUpdatedEvent
            {
                AccountId = newAccountSql.Id,
                Account = newAccountSql.ToDto(),
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);

            // Logging comes last, so an exception here still leaves the account, storages and
            // event done while the generic error is returned.
            await _accountLogService.LogUpdateAccount(newAccountSql.ToDto(), updateAccountRequest.UserInfo, cancellationToken);

            return new UpdateAccountCommandResponse
            {
                Result = HandlerResponse.ResultType.Ok,
                UpdatedAccount = newAccountSql.ToDto()
            };
        }
        catch (OperationCanceledException oce)
        {
            // Must stay before catch (Exception); C# rejects a catch for a derived exception
            // placed after it.
            Log.Information(oce, "Update Account Operation was canceled");
            return CreateErrorResponse(
                HandlerResponse.ResultType.InternalServerError,
                "REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED",
                "Operation was cancelled"
                );
        }
        catch (Exception e)
        {
            Log.Error(e, "An error occured when trying to update account");
            return CreateErrorResponse(
                HandlerResponse.ResultType.InternalServerError,
                "REST_API_MSG_AN_ERROR_OCCURRED",
                "An error has occurred");
        }
    }
    /// <summary>
    /// Only S3 accounts are tested. Each AWS or S3-compatible storage must validate as a workflow
    /// destination. The first storage of any other vendor ends the loop with success, so storages
    /// after it are not checked.
    /// </summary>
    private async Task<(bool Message, UpdateAccountCommandResponse Error)> TestWorkflows(AccountSql account, CancellationToken cancellationToken)
    {
        switch (account.ProtocolType)
        {
            case ProtocolType.AwsSdk:
                // An account with no storages leaves the loop at once and passes.
                var storageSqls = await _storageRepository.GetByAccountId(account.Id, cancellationToken);
                foreach (var storage in storageSqls)
                {
                    switch (storage.VendorType)
                    {
                        case var vendorType when ((VendorType)vendorType).IsAwsOrS3Compatible():
                            // Credentials are read from the row built from the request, once for
                            // every matching storage.
                            string credentials = CredentialHelper.ProcessCredentials(account.Credentials, _serviceScopeFactory, CredentialAction.Read, _eventBusTenantProvider.TenantId);
                            var validationResponse = await _mediator.Send(new ValidateStorageAsWorkflowsDestinationCommandRequest
                            {
                                Storage = storage.ToDto(),
                                Credentials = credentials
                            }, cancellationToken);
                            if (validationResponse.Result != HandlerResponse.ResultType.Ok)
                            {
                                return (false, CreateErrorResponse(validationResponse));
                            }
                            // This break leaves only the inner switch, so the loop moves on to the
                            // next storage.
                            break;
                        default:
                            return (true, null);
                    }
                }
                break;
            default:
                break;
        }

        return (true, null);
    }
    private async Task<UpdateAccountCommandResponse> CheckAccountWithSameName(UpdateAccountCommandRequest updateAccountRequest, AccountSql oldAccountSql, CancellationToken cancellationToken)
    {
        // The account's own row is left out, so keeping its name or changing only its case passes;
        // renaming "Backup" to "backup" succeeds unless another account has that name in any
        // letter case.
        IEnumerable<AccountSql> accounts = (await _accountRepository.GetAll(cancellationToken)).Where(s => s.Id != oldAccountSql.Id).ToList();

        return DoesAccountWithSameNameAlreadyExist(accounts, updateAccountRequest.AccountInformation.Name)
                ? CreateErrorResponse(
                    HandlerResponse.ResultType.InternalServerError,
                    "REST_API_MSG_FAILED_ACTION_ACCOUNT_WITH_SAME_NAME_EXISTS",
                    "Unable to perform action. An account with the same name already exists. Please choose a different name and try again.")
                : null;
    }
    /// <summary>
    /// Ordinal comparison ignoring case, so "S3-Main" and "s3-main" count as the same name.
    /// </summary>
    private static bool DoesAccountWithSameNameAlreadyExist(IEnumerable<AccountSql> existingAccountsSql, string name)
    {
        return existingAccountsSql.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    private static UpdateAccountCommandResponse CreateErrorResponse(HandlerResponse.ResultType result, string responseKey, string responseMessage)
    => new UpdateAccountCommandResponse()
    {
        Result = result,
        ResponseKey = responseKey,
        ResponseMessage = responseMessage
    };
    /// <summary>
    /// Copies a response from workflow validation, including ResponseMessageParams, which the other
    /// overload leaves unset.
    /// </summary>
    private static UpdateAccountCommandResponse CreateErrorResponse(HandlerResponse response)
    => new UpdateAccountCommandResponse()
    {
        Result = response.Result,
        ResponseKey = response.ResponseKey,
        ResponseMessage = response.ResponseMessage,
        ResponseMessageParams = response.ResponseMessageParams
    };

    /// <summary>
    /// Credentials are validated only when new ones (or a credentials file) come with the protocol
    /// and vendor they belong to; an update of other fields keeps the stored ones.
    /// </summary>
    private static bool VerifyCredentialsAndVendor(UpdateAccountCommandRequest updateAccountRequest) =>
        (!string.IsNullOrWhiteSpace(updateAccountRequest.AccountInformation.Credentials) || !string.IsNullOrWhiteSpace(updateAccountRequest.AccountInformation.ContentOfCredentialsFile))
        && updateAccountRequest.AccountInformation.ProtocolType.HasValue && updateAccountRequest.AccountInformation.VendorType.HasValue;

    /// <summary>
    /// Both Credentials and ContentOfCredentialsFile are forwarded; either may be empty, since
    /// VerifyCredentialsAndVendor requires only one of them.
    /// </summary>
    private ValidateCredentialsEvent CreateValidateCredentialsEvent(UpdateAccountCommandRequest updateAccountRequest)
    => new ValidateCredentialsEvent
    {
        Credentials = updateAccountRequest.AccountInformation.Credentials,
        ContentOfCredentialsFile = updateAccountRequest.AccountInformation.ContentOfCredentialsFile,
        ProtocolType = updateAccountRequest.AccountInformation.ProtocolType.Value,
        VendorType = updateAccountRequest.AccountInformation.VendorType.Value,
        TenantId = _eventBusTenantProvider.TenantId
    };

    /// <summary>
    /// Dependent storages are read before the branch because both paths act on every storage linked
    /// to the account's Id.
    /// </summary>
    private async Task UpdateAccountReTestStorages(AccountDto oldAccountDto, AccountDto newAccountDto, CancellationToken cancellationToken)
    {
        // Get all storages which belong to this account
        var storagesThatDependOnAccount = await _storageRepository.GetByAccountId(newAccountDto.Id, cancellationToken);

        // Check if we need another test
        if (AccountsHelper.AccountUpdateRequiresReTesting(newAccountDto, oldAccountDto))
        {
            // make all storages offline again
            foreach (string storage in storagesThatDependOnAccount.Select(storage => storage.Id))
            {
                // Status NotTested is written together with the account Id and autodiscovery
                // group, and the cache entry is dropped so readers see the reset.
                await _storageRepository.Update(storage, StorageUpdateDefinitions.UpdateAccountWithStatus(newAccountDto.Id, newAccountDto.AutodiscoveryDestinationGroupId, StorageStatusType.NotTested), cancellationToken);
                await _storageCachedProvider.InvalidateEntry(storage, cancellationToken);
            }
            // Read again so the event carries rows with their NotTested status and new group, not
            // the copies read before the writes.
            storagesThatDependOnAccount = await _storageRepository.GetByAccountId(newAccountDto.Id, cancellationToken);
            // publish event to check all storages again
            await _eventBusService.PublishTestStorageEvent(new TestStoragesEvent
            {
                StoragesMessage = storagesThatDependOnAccount.ToDto(),
                AccountMessage = AccountMapperExtensions.ToAccountMessage(newAccountDto),
                ProtocolType = (ProtocolType)newAccountDto.ProtocolType,
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);
        }
        else // just set group
        {
            var storages = storagesThatDependOnAccount.Select(storage => storage.Id).ToList();
            foreach (string storage in storages)
            {
                // Without a retest only the group changes; status and account link stay as stored,
                // and each storage's cache entry is dropped right after its write.
                await _storageRepository.Update(storage, StorageUpdateDefinitions.UpdateGroup(newAccountDto.AutodiscoveryDestinationGroupId), cancellationToken);
                await _storageCachedProvider.InvalidateEntry(storage, cancellationToken);
            }
        }
    }
}
