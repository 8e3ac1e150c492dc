/*
 * Creates a new account in response to AddAccountCommandRequest. Handle runs a fixed chain of
 * checks and stops at the first failure with an Error response: the protocol module must be
 * enabled, no account may share the name, the credentials must pass an RPC over the event bus, and
 * no account of the same vendor and protocol may hold the same credentials. Only after these
 * checks are the validated credentials encrypted and the account stored. UpdateAccount then links
 * the requested storages, invalidates the affected cache entries and records the addition through
 * the account log service. Exceptions, including cancellation, become Error responses instead of
 * being thrown.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.database.common;

namespace jalridex.mdss.storages.service;

internal class AddAccountCommandHandler : IRequestHandler<AddAccountCommandRequest, AddAccountCommandResponse>
{
    private IAccountRepository _accountRepository;
    private IStorageRepository _storageRepository;
    private IAccountLogService _accountLogService;
    private IEventBusService _eventBusService;
    private IServiceScopeFactory _serviceScopeFactory;
    private IEventBusTenantProvider _eventBusTenantProvider;
    private readonly ICachedProvider<NewStorage> _storageCachedProvider;
    private readonly ICachedProvider<AccountDto> _accountCachedProvider;

    public AddAccountCommandHandler(
        IAccountRepository accountRepository,
        IStorageRepository storageRepository,
        IAccountLogService accountLogService,
        ICachedProviderFactory cachedProviderFactory,
        IEventBusService eventBusService,
        IServiceScopeFactory serviceScopeFactory,
        IEventBusTenantProvider eventBusTenantProvider)
    {
        _accountRepository = accountRepository;
        _storageRepository = storageRepository;
        _accountLogService = accountLogService;
        _eventBusService = eventBusService;
        _serviceScopeFactory = serviceScopeFactory;
        _eventBusTenantProvider = eventBusTenantProvider;
        // Both cache providers come from the factory, so a null factory throws
        // ArgumentNullException when the handler is constructed.
        _storageCachedProvider = cachedProviderFactory?.CreateStorageCachedProvider() ?? throw new ArgumentNullException(nameof(cachedProviderFactory));
        _accountCachedProvider = cachedProviderFactory?.CreateAccountCachedProvider() ?? throw new ArgumentNullException(nameof(cachedProviderFactory));
    }

    public async Task<AddAccountCommandResponse> Handle(AddAccountCommandRequest addAccountRequest, CancellationToken cancellationToken)
    {
        // This check is outside the try block, so a token cancelled before the call throws to the
        // caller instead of producing the cancelled response.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // CheckProtocolEnabled returns null when the protocol is enabled, so any non-null
            // value is a ready-made error response.
            var checkIfProtocolEnabled = CheckProtocolEnabled(addAccountRequest);
            if (checkIfProtocolEnabled != null)
            {
                return checkIfProtocolEnabled;
            }

            // Name uniqueness is checked before the credential RPC, so a duplicate name is
            // rejected without calling the validation service.
            var existingAccount = await _accountRepository.GetByName(addAccountRequest.AccountInformation.Name, cancellationToken);
            if (existingAccount != null)
            {
                Log.Error("Failed to add account. Account with the same name exists (name: {Name}).", addAccountRequest.AccountInformation.Name);
                return CreateErrorResponse("REST_API_MSG_FAILED_ACTION_ACCOUNT_WITH_SAME_NAME_EXISTS", "Unable to perform action. An account with the same name already exists. Please choose a different name and try again.");
            }

            // The RPC returns the credentials that are later compared and encrypted. A non-Ok
            // result or null credentials passes the RPC's own response key and message back to the
            // caller.
            var credentialsResponse = await _eventBusService.PublishValidateCredentialsRpcEvent(CreateValidateCredentialsEvent(addAccountRequest), cancellationToken);
            if (credentialsResponse.Result != RpcResponse.ResultType.Ok || credentialsResponse.Credentials == null)
            {
                Log.Error("Failed to add account. Account credentials are invalid (name: {Name}).", addAccountRequest.AccountInformation.Name);
                return CreateErrorResponse(credentialsResponse.ResponseKey!, credentialsResponse.ResponseMessage!);
            }

            // Only accounts of the same vendor type are scanned. Each stored credential is
            // decrypted and compared with the validated one, and a match counts as a duplicate
            // only when the protocol type matches too.
            var existingAccounts = await _accountRepository.GetAllByVendorType((int)addAccountRequest.AccountInformation.VendorType, cancellationToken);
            foreach (var account in existingAccounts)
            {
                var decryptedCredentials = CredentialHelper.ProcessCredentials(account.Credentials!, _serviceScopeFactory, CredentialAction.Decrypt, _eventBusTenantProvider.TenantId);

                // string.Equals compares ordinally and returns false when the decryption result is
                // null, so an account whose credentials fail to decrypt is never treated as a
                // duplicate.
                if (string.Equals(decryptedCredentials, credentialsResponse.Credentials))
                {
                    if (account.ProtocolType == addAccountRequest.AccountInformation.ProtocolType)
                        return HandleExistingCredentials(account, addAccountRequest);
                }
            }

            // Encryption happens only after every check has passed. The request object itself is
            // changed so its Credentials hold the encrypted value before it is turned into an
            // account record.
            var encryptedCredentials = CredentialHelper.ProcessCredentials(credentialsResponse.Credentials, _serviceScopeFactory, CredentialAction.Encrypt, _eventBusTenantProvider.TenantId);

            addAccountRequest.AccountInformation.Credentials = encryptedCredentials;
            return await UpdateAccount(addAccountRequest, cancellationToken);
        }
        catch (OperationCanceledException ex)
        {
            Log.Information(ex, "Add Account Operation was canceled");
            return CreateErrorResponse("REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED", "Operation was cancelled");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "There was an error trying to add account");
            return CreateErrorResponse("REST_API_MSG_AN_ERROR_OCCURRED", "An error has occurred");
        }
    }

    /// <summary>
    /// Persists the account, then applies side effects in order. Each listed storage is pointed at
    /// the new account id and autodiscovery destination group and its cache entry dropped; then the
    /// account's cache entry is dropped and the addition logged. If Add reports false, none of
    /// these steps run. A null StorageIds list is treated as empty.
    /// </summary>
    private async Task<AddAccountCommandResponse> UpdateAccount(AddAccountCommandRequest addAccountRequest, CancellationToken cancellationToken)
    {
        var addAccount = AccountsHelper.CreateAddAccount(addAccountRequest);

        if (!await _accountRepository.Add(addAccount, cancellationToken))
        {
            Log.Error("Failed to add account to database (name: {Name}).", addAccountRequest.AccountInformation.Name);
            return CreateErrorResponse("REST_API_MSG_FAILED_TO_ADD_ACCOUNT_TO_DATABASE", "Failed to add account to database.");
        }

        foreach (var storageId in addAccountRequest.AccountInformation.StorageIds ?? Array.Empty<string>())
        {
            // The update definition depends only on the new account, so it is the same for every
            // storage in the loop.
            var updateDefinition = StorageUpdateDefinitions.UpdateAccount(addAccount.Id, addAccount.AutodiscoveryDestinationGroupId);
            await _storageRepository.Update(storageId, updateDefinition, cancellationToken);
            // Invalidating right after each update keeps later cached reads of this storage from
            // returning the record as it was before the link.
            await _storageCachedProvider.InvalidateEntry(storageId, cancellationToken);
        }

        // Drops any cached entry under the new account id so later reads through this cache
        // provider load the stored record.
        await _accountCachedProvider.InvalidateEntry(addAccount.Id, cancellationToken);
        await _accountLogService.LogAddAccount(addAccount.ToDto(), addAccountRequest.UserInfo, cancellationToken);
        return CreateSuccessResponse(addAccount);
    }

    /// <summary>
    /// The log message splices the account's log template into the text and passes the template's
    /// data objects as the structured values.
    /// </summary>
    private static AddAccountCommandResponse CheckProtocolEnabled(AddAccountCommandRequest addAccountRequest)
    {
        var logInfo = addAccountRequest.AccountInformation.GetLogInfo();

        if (!IsProtocolTypeEnabled(addAccountRequest.AccountInformation.ProtocolType))
        {
            Log.Error("Account " + logInfo.Template + " cannot be created. Protocol is not enabled.", logInfo.DataObjects);
            return CreateErrorResponse("REST_API_MSG_FAILED_ACTION_PROTOCOL_TYPE_NOT_ENABLED", "Unable to perform action. The requested storage type is not enabled.");
        }
        return null!;
    }

    private static AddAccountCommandResponse CreateSuccessResponse(AccountSql newAccountSql)
    {
        return new AddAccountCommandResponse
        {
            Result = HandlerResponse.ResultType.Ok,
            Account = newAccountSql.ToDto()
        };
    }

    /// <summary>
    /// The optional account is attached even on errors. HandleExistingCredentials passes the
    /// conflicting account, so the response identifies which account already holds the credentials.
    /// </summary>
    private static AddAccountCommandResponse CreateErrorResponse(string responseKey, string responseMessage, AccountSql? accountSql = null)
    {
        return new AddAccountCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = responseKey,
            ResponseMessage = responseMessage,
            Account = accountSql.ToDto()
        };
    }

    /// <summary>
    /// Builds the RPC payload from the request's credential, file content, protocol and vendor
    /// fields, and stamps it with the current tenant id.
    /// </summary>
    private ValidateCredentialsEvent CreateValidateCredentialsEvent(AddAccountCommandRequest addAccountRequest)
    {
        return new ValidateCredentialsEvent
        {
            Credentials = addAccountRequest.AccountInformation.Credentials,
            ContentOfCredentialsFile = addAccountRequest.AccountInformation.ContentOfCredentialsFile,
            ProtocolType = addAccountRequest.AccountInformation.ProtocolType,
            VendorType = addAccountRequest.AccountInformation.VendorType,
            TenantId = _eventBusTenantProvider.TenantId
        };
    }

    private static AddAccountCommandResponse HandleExistingCredentials(AccountSql existingAccountCredentials, AddAccountCommandRequest addAccountRequest)
    {
        var logInfo = existingAccountCredentials.ToDto().GetLogInfo();

        Log.Error("Failed to add account (name: " + addAccountRequest.AccountInformation.Name +
            "). An account with the same credentials exists (" + logInfo.Template + ").", logInfo.DataObjects);
        return CreateErrorResponse("REST_API_MSG_FAILED_ACTION_ACCOUNT_WITH_SAME_CREDENTIALS_EXISTS", "Unable to perform action. An account with the same credentials already exists", existingAccountCredentials);
    }

    /// <summary>
    /// A protocol counts as enabled when its integer value appears in
    /// CommonEnvironmentVariable.EnabledModules; for example, a protocol with enum value 2 is
    /// enabled only if that collection contains 2.
    /// </summary>
    private static bool IsProtocolTypeEnabled(ProtocolType protocolType)
    {
        return (CommonEnvironmentVariable.EnabledModules).Contains((int)protocolType);
    }
}
