/*
 * Handles an account-changed notification by rewriting the stored move/copy remediation configs
 * whose destination is that account. Handle checks cancellation, gives
 * MoveCopyRemediationConfigUpdater a selector and a projection, and reports success once the
 * update completes.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.workflowmanager.service;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class AccountUpdatedNotificationHandler : IRequestHandler<AccountUpdatedNotificationCommand, AccountUpdatedNotificationResponse>
{
    private MoveCopyRemediationConfigUpdater _moveCopyRemediationConfigUpdater;

    public AccountUpdatedNotificationHandler(MoveCopyRemediationConfigUpdater moveCopyRemediationConfigUpdater)
    {
        _moveCopyRemediationConfigUpdater = moveCopyRemediationConfigUpdater;
    }

    public async Task<AccountUpdatedNotificationResponse> Handle(AccountUpdatedNotificationCommand request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The selector keeps configs whose destination account id equals the updated id. The
        // projection builds a fresh DTO that swaps in the new account and copies the storage, user
        // and folder-structure settings. Any property not listed here takes its default in the new
        // DTO.
        await _moveCopyRemediationConfigUpdater.Update(request.AccountId,
            (config) => config.DestinationAccountInformation.Id == request.AccountId,
            (config) => new MoveCopyRemediationConfigDto
            {
                DestinationStorageInformation = config.DestinationStorageInformation,
                DestinationAccountInformation = request.Account,
                UserId = config.UserId,
                KeepFolderStructure = config.KeepFolderStructure
            },
            "Account",
            cancellationToken);

        // Success is returned whenever Update completes. Exceptions from Update propagate rather
        // than producing a failure result.
        return new AccountUpdatedNotificationResponse() { Result = HandlerResponse.ResultType.Success };
    }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class AccountUpdatedNotificationCommand : IRequest<AccountUpdatedNotificationResponse>
{
    public required string AccountId { get; set; }
    public required AccountDto Account { get; set; }

    public AccountUpdatedNotificationCommand() { }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class AccountUpdatedNotificationResponse : HandlerResponse
{
    public AccountUpdatedNotificationResponse() { }
}
