/*
 * Logs four security checklist actions: verification, single item update, checklist activation,
 * and enabling all items. Item updates are logged from a DTO; the other three are logged from
 * their command responses, with optional cancellation.
 */
using System.Threading.Tasks;
using System.Threading;

namespace jalridex.mdcs.api.gateway
{
    public interface ISecurityChecklistAuditor
    {
        Task LogVerifySecurityChecklist(VerifySecurityChecklistCommandResponse response, CancellationToken cancellationToken = default);
        Task LogUpdateSecurityChecklistItem(UpdateSecurityChecklistItemDto updateSecurityChecklistItemDto, CancellationToken cancellationToken = default);
        Task LogUpdateSecurityChecklistActivation(UpdateSecurityChecklistActivationCommandResponse response, CancellationToken cancellationToken = default);
        Task LogEnableAllSecurityChecklistItems(EnableAllSecurityChecklistItemsCommandResponse response, CancellationToken cancellationToken = default);
    }
}
