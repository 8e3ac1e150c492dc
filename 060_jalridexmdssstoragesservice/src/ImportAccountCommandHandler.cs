/*
 * Imports one account. It checks that the protocol is enabled and the target group exists, rejects
 * an ID already in use and renames on a name clash. It then refuses credentials matching an
 * existing account of the same protocol, encrypts the credentials, stores the account and writes
 * an audit entry. Each failure is logged and returned as an error response, some with a key and
 * message from CreateErrorResponse. Cancellation and other exceptions inside the main flow are
 * caught and returned as error responses rather than rethrown.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;
using static jalridex.mdss.storages.service.StoragesExtensions;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace jalridex.mdss.storages.service
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
    internal partial class ImportAccountCommandHandler : IRequestHandler<ImportAccountCommandRequest, ImportAccountCommandResponse>
    {
        private readonly IAccountRepository _accountRepository;
        private readonly IGroupRepository _groupRepository;
        private readonly IAccountLogService _accountLogService;
        /// <summary>
        /// Passed to CredentialHelper together with the tenant ID from _eventBusTenantProvider
        /// whenever credentials are encrypted or decrypted.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly IEventBusTenantProvider _eventBusTenantProvider;
        private readonly ILogger<ImportAccountCommandHandler> _logger;

        /// <summary>
        /// These partial methods get their bodies from the LoggerMessage attribute, which fixes
        /// each one's level and message template.
        /// </summary>
        [LoggerMessage(
            Level = LogLevel.Error,
            Message = "Account (name: {AccountName}; ID: {AccountId}) cannot be imported. Protocol is not enabled.")]
        protected partial void LogProtocolNotEnabled(string accountName, string accountId);

        [LoggerMessage(
            Level = LogLevel.Error,
            Message = "Account (name: {AccountName}; ID: {AccountId}) was not imported. The specified group does not exist")]
        protected partial void LogGroupNotFound(string accountName, string accountId);

        [LoggerMessage(
            Level = LogLevel.Information,
            Message = "Skipped importing account with id {AccountId} and name {AccountName}. There is already an account with this information")]
        protected partial void LogAccountAlreadyExists(string accountId, string accountName);

        [LoggerMessage(
            Level = LogLevel.Error,
            Message = "Account (name: {AccountName}; ID: {AccountId}) was not imported")]
        protected partial void LogImportFailed(string accountName, string accountId);

        [LoggerMessage(
            Level = LogLevel.Information,
            Message = "Import Account operation was canceled")]
        protected partial void LogImportCancelled(Exception ex);

        [LoggerMessage(
            Level = LogLevel.Error,
            Message = "Failed to import account")]
        protected partial void LogImportError(Exception ex);

        [LoggerMessage(
            Level = LogLevel.Information,
            Message = "Renaming account {AccountName} to avoid name conflict during import.")]
        protected partial void LogAccountRenamed(string accountName);

        [LoggerMessage(
            Level = LogLevel.Information,
            Message = "Skipped importing account. An account with the same credentials already exists (name: {ExistingAccountName}; ID: {ExistingAccountId}).")]
        protected partial void LogAccountWithSameCredentialsExists(string existingAccountName, string existingAccountId);

        public ImportAccountCommandHandler(IAccountRepository accountRepository, IGroupRepository groupRepository,
            IAccountLogService accountLogService, IServiceScopeFactory serviceScopeFactory, IEventBusTenantProvider eventBusTenantProvider, ILogger<ImportAccountCommandHandler> logger)
        {
            _accountRepository = accountRepository;
            _groupRepository = groupRepository;
            _accountLogService = accountLogService;
            _serviceScopeFactory = serviceScopeFactory;
            _eventBusTenantProvider = eventBusTenantProvider;
            _logger = logger;
        }

        public async Task<ImportAccountCommandResponse> Handle(ImportAccountCommandRequest importAccountRequest, CancellationToken cancellationToken)
        {
            // This sits outside the try block, so a token already cancelled on entry throws to the
            // caller instead of producing the cancelled-error response below.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                ImportAccountDto account;
                account = importAccountRequest.Account;

                // Checks run in order and each failure returns early, so nothing is stored unless
                // all pass. The plain error responses here carry no response key or message.
                if (!account.ProtocolType.IsProtocolTypeEnabled())
                {
                    LogProtocolNotEnabled(account.Name, account.Id);
                    return new ImportAccountCommandResponse { Result = HandlerResponse.ResultType.Error };
                }
                var group = await _groupRepository.GetById(account.AutodiscoveryDestinationGroupId, cancellationToken);
                if (group == null)
                {
                    LogGroupNotFound(account.Name, account.Id);
                    return new ImportAccountCommandResponse { Result = HandlerResponse.ResultType.Error };
                }

                // An existing ID is a hard failure, while an existing name only triggers a rename
                // below.
                var existingAccountWithId = await _accountRepository.GetById(account.Id, cancellationToken);
                if (existingAccountWithId != null)
                {
                    LogAccountAlreadyExists(account.Id, account.Name);
                    return CreateErrorResponse("REST_API_MSG_FAILED_TO_IMPORT_ACCOUNT_ALREADY_EXISTS", "Failed to import account. An account with the same name or ID already exists");
                }

                var existingAccountWithName = await _accountRepository.GetByName(account.Name, cancellationToken);
                if (existingAccountWithName != null)
                {
                    LogAccountRenamed(account.Name);

                    // A name clash is resolved by appending an underscore and a version-7 GUID, so
                    // Billing becomes Billing_ followed by the GUID. The edit is made on the
                    // request's account before CreateImportAccount builds the entity from the
                    // request.
                    account.Name = $"{account.Name}_{Guid.CreateVersion7()}";
                }

                var importedAccount = AccountsHelper.CreateImportAccount(importAccountRequest);

                // This runs before the encryption step, because stored credentials are decrypted
                // and compared with importedAccount's credentials as they stand. Placed after
                // encryption, it would compare against ciphertext.
                var credentialsUniquenessErrorResponse = await CheckCredentialsUniqueness(importedAccount, cancellationToken);
                if (credentialsUniquenessErrorResponse != null)
                {
                    return credentialsUniquenessErrorResponse;
                }

                var encryptedCredentials = CredentialHelper.ProcessCredentials(importedAccount.Credentials,
                    _serviceScopeFactory, CredentialAction.Encrypt, _eventBusTenantProvider.TenantId);

                // The encrypted form replaces the credentials on the entity, so both the stored
                // row and the audit entry below get only encrypted credentials.
                importedAccount.Credentials = encryptedCredentials!;

                // A false result from Add counts as failure: a plain error response is returned
                // and no audit entry is written.
                bool addedAccount = await _accountRepository.Add(importedAccount, cancellationToken);
                if (!addedAccount)
                {
                    LogImportFailed(importedAccount.Name, importedAccount.Id);
                    return new ImportAccountCommandResponse { Result = HandlerResponse.ResultType.Error };
                }

                // The audit entry is written only after a successful Add, with the user info taken
                // from the request.
                await _accountLogService.LogAddAccount(importedAccount.ToDto()!, importAccountRequest.UserInfo, cancellationToken);
                return new ImportAccountCommandResponse { Result = HandlerResponse.ResultType.Success };
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation raised during the awaited calls lands here. It is logged at
                // Information level and returned with its own response key rather than treated as
                // a failure.
                LogImportCancelled(ex);
                return CreateErrorResponse("REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED", "Operation was cancelled");
            }
            catch (Exception ex)
            {
                // Any other exception, including ones from the repositories or CredentialHelper,
                // is logged and becomes a generic error response.
                LogImportError(ex);
                return CreateErrorResponse("REST_API_MSG_AN_ERROR_OCCURRED", "An error has occurred");
            }
        }

        /// <summary>
        /// Returns null when no clash is found, otherwise the error response to send back. Every
        /// stored account is loaded, but only those with the same protocol type are decrypted and
        /// compared ordinally. Matching credentials under another protocol therefore pass.
        /// </summary>
        private async Task<ImportAccountCommandResponse?> CheckCredentialsUniqueness(AccountSql importedAccount, CancellationToken cancellationToken)
        {
            var existingAccounts = await _accountRepository.GetAll(cancellationToken);

            foreach (var existingAccount in existingAccounts)
            {
                if (existingAccount.ProtocolType != importedAccount.ProtocolType)
                    continue;

                var decryptedExistingAccountCredentials = CredentialHelper.ProcessCredentials(existingAccount.Credentials,
                    _serviceScopeFactory, CredentialAction.Decrypt, _eventBusTenantProvider.TenantId);

                if (!string.Equals(decryptedExistingAccountCredentials, importedAccount.Credentials, StringComparison.Ordinal))
                    continue;

                // Two log lines are written: a general import failure, then the name and ID of the
                // account already holding these credentials.
                LogImportFailed(importedAccount.Name, importedAccount.Id);
                LogAccountWithSameCredentialsExists(existingAccount.Name, existingAccount.Id);

                return CreateErrorResponse("REST_API_MSG_FAILED_TO_IMPORT_ACCOUNT_WITH_SAME_CREDENTIALS_EXISTS", "Failed to import account. An account with the same credentials already exists.");
            }

            return null;
        }

        /// <summary>
        /// Builds the error responses that carry a response key and a fallback message; the plain
        /// error returns elsewhere leave both unset.
        /// </summary>
        private static ImportAccountCommandResponse CreateErrorResponse(string errorCode, string errorMessage)
        {
            return new ImportAccountCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = errorCode,
                ResponseMessage = errorMessage,
            };
        }
    }
}
