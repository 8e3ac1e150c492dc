/*
 * Answers read queries on accounts sent through MediatR. Handle switches on the request's
 * DbQueryType and hands off to a lookup by id, a full enumeration or a count. Each branch wraps
 * its result as JSON in an AccountDbQueryCommandResponse: the single-account and count cases use
 * Content, and the enumeration uses ListContent. The lookup reads the account through a cached
 * provider, while enumeration and counting query the account repository; both lookup and
 * enumeration then load storages from the storage repository. Inside Handle's try block every
 * exception becomes an Error response with a response key and message.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.storages.service;

/// <summary>
/// MediatR resolves this for AccountDbQueryCommandRequest. Its fields are set only in the
/// constructor, so it keeps no per-request state between calls.
/// </summary>
internal class AccountDbQueryCommandHandler : IRequestHandler<AccountDbQueryCommandRequest, AccountDbQueryCommandResponse>
{
    private IAccountRepository _repository;
    /// <summary>
    /// Only GetAccountById reads through this cache. Enumeration and counting go straight to
    /// _repository.
    /// </summary>
    private ICachedProvider<AccountDto> _accountCachedProvider;
    private IStorageRepository _storageRepository;
    /// <summary>
    /// Passed to CredentialHelper, together with the tenant id from _eventBusTenantProvider, when
    /// stored credentials are decrypted during enumeration.
    /// </summary>
    private IServiceScopeFactory _serviceScopeFactory;
    private IEventBusTenantProvider _eventBusTenantProvider;

    public AccountDbQueryCommandHandler(
        IAccountRepository accountRepository,
        ICachedProvider<AccountDto> accountCachedProvider,
        IStorageRepository storageRepository,
        IServiceScopeFactory serviceScopeFactory,
        IEventBusTenantProvider eventBusTenantProvider)
    {
        _repository = accountRepository;
        _accountCachedProvider = accountCachedProvider;
        _storageRepository = storageRepository;
        _serviceScopeFactory = serviceScopeFactory;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    public async Task<AccountDbQueryCommandResponse> Handle(AccountDbQueryCommandRequest accountDbQueryRequest, CancellationToken cancellationToken)
    {
        // This check sits outside the try block. A token already cancelled on entry therefore
        // throws to the caller instead of producing the cancelled response below.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            switch (accountDbQueryRequest.DbQueryType)
            {
                // GET BY
                case DbQueryType.GetById:
                    // A lookup by id needs a JSON body; without one the request is rejected before
                    // any data access.
                    if (accountDbQueryRequest.Content == null)
                    {
                        return new AccountDbQueryCommandResponse
                        {
                            Result = HandlerResponse.ResultType.Error,
                            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                            ResponseMessage = "An error has occurred",
                        };
                    }

                    // Content must hold a serialized GetAccountByIdRequest. A null result gives
                    // the generic error, and any exception the parser throws is handled by the
                    // generic catch below.
                    var getAccountByIdRequest = JsonParser<GetAccountByIdRequest>.Deserialize(accountDbQueryRequest.Content.Value);
                    if (getAccountByIdRequest == null)
                    {
                        return new AccountDbQueryCommandResponse
                        {
                            Result = HandlerResponse.ResultType.Error,
                            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                            ResponseMessage = "An error has occurred",
                        };
                    }
                    return await GetAccountById(getAccountByIdRequest.AccountId, cancellationToken);

                // GET ALL
                case DbQueryType.EnumerateAll:
                    return await EnumerateAccounts(cancellationToken);

                // GET COUNT
                case DbQueryType.CountAll:
                    return await CountAccounts(cancellationToken);

                default:
                    // An unknown query type throws here, but the generic catch turns it into the
                    // standard error response, so the caller never sees the exception.
                    throw new ArgumentOutOfRangeException(nameof(accountDbQueryRequest), accountDbQueryRequest, null);
            }
        }
        catch (OperationCanceledException ex)
        {
            // This catch is placed ahead of the general Exception handler, which would also match
            // it. Cancellation is therefore logged at Information level and reported under its own
            // response key.
            Log.Information(ex, "Read Account Operation was canceled");
            return new AccountDbQueryCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED",
                ResponseMessage = "Operation was cancelled",
            };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred when trying to read account");
            return new AccountDbQueryCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error has occurred",
            };
        }
    }

    /// <summary>
    /// Finds the account through the cache provider, then loads its storages and merges both into
    /// one AccountWithStoragesDto. The DTO's Id comes from the accountId argument, not from the
    /// cached record.
    /// </summary>
    private async Task<AccountDbQueryCommandResponse> GetAccountById(string accountId, CancellationToken cancellationToken)
    {
        // Checked again here so that a cancellation arriving after parsing reaches the
        // OperationCanceledException catch in Handle.
        cancellationToken.ThrowIfCancellationRequested();
        var account = await _accountCachedProvider.GetById(accountId, cancellationToken);

        // A missing account is reported with ResultType.Error. Callers that check
        // the result type see that value.
        if (account == null)
        {
            return new AccountDbQueryCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_GET_ACCOUNT_BY_ID_FAILED_ACCOUNT_NOT_FOUND",
                ResponseMessage = "Failed to retrieve an account using the provided account ID. Account could not be found",
            };
        }

        // Only reached for an account that exists. The storages become both the nested Storages
        // list and, through ToDto, part of the serialized content.
        var accountStorages = await _storageRepository.GetByAccountId(accountId, cancellationToken);
        var accountWithStorages = new AccountWithStoragesDto
        {
            Id = accountId,
            Name = account.Name,
            Description = account.Description,
            Credentials = account.Credentials,
            ProtocolType = (ProtocolType)account.ProtocolType,
            VendorType = account.VendorType,
            AutoDiscovery = account.AutoDiscovery,
            AutodiscoveryDestinationGroupId = account.AutodiscoveryDestinationGroupId,
            Storages = accountStorages.ToDto()
        };

        return new AccountDbQueryCommandResponse
        {
            Result = HandlerResponse.ResultType.Ok,
            Content = JsonParser<AccountWithStoragesDto>.SerializeToElement(accountWithStorages)
        };
    }

    /// <summary>
    /// Builds the list in two passes. The first pass decrypts every account's stored credentials in
    /// place, and the second pairs each account with its storages. The first pass finishes before
    /// any storage query, so one decryption failure returns an Error response without touching the
    /// storage repository and without a partial list.
    /// </summary>
    private async Task<AccountDbQueryCommandResponse> EnumerateAccounts(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // ToList materializes the result so both loops walk the same objects, and the credentials
        // written in the first loop are still there in the second.
        var accounts = (await _repository.GetAll(cancellationToken)).ToList();
        foreach (var account in accounts)
        {
            // Decrypts using the tenant id from the event bus tenant provider. A null result
            // aborts the whole enumeration.
            string? decryptedCredentials = CredentialHelper.ProcessCredentials(account.Credentials!, _serviceScopeFactory, CredentialAction.Decrypt, _eventBusTenantProvider.TenantId);
            if (decryptedCredentials == null)
            {
                return new AccountDbQueryCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error has occurred",
                };
            }
            // Overwrites the entity's credentials in memory so the DTOs built below carry the
            // decrypted value.
            account.Credentials = decryptedCredentials;
        }

        var accountsWithStorages = new List<AccountWithStoragesDto>();
        foreach (var account in accounts)
        {
            // Runs one storage query per account, each awaited in turn, so N accounts make N calls
            // to the storage repository.
            var accountStorages = await _storageRepository.GetByAccountId(account.Id, cancellationToken);
            accountsWithStorages.Add(new AccountWithStoragesDto
            {
                Id = account.Id,
                Description = account.Description,
                Name = account.Name,
                Credentials = account.Credentials,
                ProtocolType = account.ProtocolType,
                // account.VendorType may be null; derive from associated storages as fallback
                VendorType = (StorageVendorType?)account.VendorType ?? accountStorages.FirstOrDefault()?.VendorType,
                AutoDiscovery = account.AutoDiscovery,
                AutodiscoveryDestinationGroupId = account.AutodiscoveryDestinationGroupId,
                Storages = accountStorages.ToDto()
            });
        }

        // With no accounts, the response is still Ok, built from an empty list.
        return new AccountDbQueryCommandResponse
        {
            Result = HandlerResponse.ResultType.Ok,
            ListContent = JsonParser<AccountWithStoragesDto>.SerializeCollection(accountsWithStorages!)
        };
    }

    /// <summary>
    /// Counts through the repository and wraps the number in a CountResult, so it travels in
    /// Content as a JSON object rather than a bare number.
    /// </summary>
    private async Task<AccountDbQueryCommandResponse> CountAccounts(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var count = await _repository.CountAll(cancellationToken);
        return new AccountDbQueryCommandResponse
        {
            Result = HandlerResponse.ResultType.Ok,
            Content = JsonParser<CountResult>.SerializeToElement(new CountResult{Count = count})
        };
    }
}
