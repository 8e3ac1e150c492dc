/*
 * Deletes an account through a MediatR request, but only when the account exists and no storages
 * refer to it. After the repository delete succeeds, the cached account entry is invalidated and
 * the removal is logged against the requesting user. Expected failures, cancellation during the
 * awaited calls and any other exception are each turned into a response with a result type,
 * message key and text, built by the shared CreateResponse helper.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.storages.service;

internal class DeleteAccountCommandHandler : IRequestHandler<DeleteAccountCommandRequest, DeleteAccountCommandResponse>
{
    private readonly IAccountRepository _accountRepository;
    private readonly IAccountLogService _accountLogService;
    private readonly IStorageRepository _storageRepository;
    /// <summary>
    /// Built once in the constructor from the factory; a null factory throws ArgumentNullException
    /// there.
    /// </summary>
    private readonly ICachedProvider<AccountDto> _accountCachedProvider;

    public DeleteAccountCommandHandler(
        IAccountRepository accountRepository,
        IAccountLogService accountLogService,
        IStorageRepository storageRepository,
        ICachedProviderFactory cachedProviderFactory)
    {
        _accountRepository = accountRepository;
        _accountLogService = accountLogService;
        _storageRepository = storageRepository;

        _accountCachedProvider = cachedProviderFactory?.CreateAccountCachedProvider()
                                    ?? throw new ArgumentNullException(nameof(cachedProviderFactory)); ;
    }


    public async Task<DeleteAccountCommandResponse> Handle(DeleteAccountCommandRequest deleteAccountRequest, CancellationToken cancellationToken)
    {
        // This check sits outside the try, so a token already cancelled on entry throws to the
        // caller instead of becoming the Failed response built in the catch below.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var account = await _accountRepository.GetById(deleteAccountRequest.AccountId, cancellationToken);

            // Account with that id doesn't exist
            if (account == null)
            {
                return CreateResponse(HandlerResponse.ResultType.InvalidInput, "REST_API_MSG_DELETE_ACCOUNT_FAILED_NOT_FOUND", "Unable to delete account. The requested account was not found in the database");
            }

            // An account that any storage still references is refused, so the delete never leaves
            // storages pointing at a missing account.
            if ((await _storageRepository.GetByAccountId(deleteAccountRequest.AccountId, cancellationToken)).Any())
            {
                return CreateResponse(HandlerResponse.ResultType.Failed, "REST_API_MSG_ACCOUNT_STILL_HAS_STORAGE_IDS", "Failed to delete account because it still has storages");
            }

            // The DTO and its log info are taken before the delete, because the error log and
            // LogRemoveAccount below still need the account data after its row is gone.
            var accountDto = account.ToDto();
            var accountLogInfo = accountDto.GetLogInfo();

            if (!await _accountRepository.Delete(deleteAccountRequest.AccountId, cancellationToken))
            {
                Log.Error("Account " + accountLogInfo.Template + " could not be removed", accountLogInfo.DataObjects);
                return CreateResponse(HandlerResponse.ResultType.Failed, "REST_API_MSG_DELETE_STORAGE_FAILED_CANNOT_REMOVE_DB_ENTRY", "Unable to delete storage. There was a problem with the database");
            }


            // Runs only after a successful delete, so a failed delete leaves the cache untouched.
            // If this call or the log call throws, the general catch returns Failed even though
            // the row is already removed.
            await _accountCachedProvider.InvalidateEntry(deleteAccountRequest.AccountId, cancellationToken);
            await _accountLogService.LogRemoveAccount(accountDto, deleteAccountRequest.UserInfo, cancellationToken);

            return new DeleteAccountCommandResponse() { Result = HandlerResponse.ResultType.Ok };
        }
        catch (OperationCanceledException e)
        {
            Log.Information(e, "Delete Account Operation was canceled");
            return CreateResponse(HandlerResponse.ResultType.Failed, "REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED", "Operation was cancelled");
        }
        catch (Exception e)
        {
            Log.Error(e, "An error occurred when trying to delete account");
            return CreateResponse(HandlerResponse.ResultType.Failed, "REST_API_MSG_AN_ERROR_OCCURRED", "An error has occurred");
        }
    }
    private static DeleteAccountCommandResponse CreateResponse(HandlerResponse.ResultType result, string responseKey, string responseMessage)
    {
        return new DeleteAccountCommandResponse()
        {
            Result = result,
            ResponseKey = responseKey,
            ResponseMessage = responseMessage
        };
    }
}
