/*
 * Declares a per-file cache of remediation state keyed by file id, holding three things: actions
 * grouped by RemediationType, a list of handler identifiers, and a last-modified time. Actions are
 * seeded with InitializeActions and changed one at a time with UpdateAction. Handler identifiers
 * are set with InitializeHandlerQueue, which returns a bool, and replaced with UpdateHandlerQueue.
 * CleanupFileCache takes only a file id.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;
internal interface IRemediationStatusCachedProvider
{
    Task InitializeActions(string fileId, RemediationType remediationType, IEnumerable<ObjectRemediationActionDto> actions, CancellationToken cancellationToken = default);
    Task UpdateAction(string fileId, RemediationType remediationType, ObjectRemediationActionDto action, CancellationToken cancellationToken = default);
    Task<bool> AreAllActionsCompleted(string fileId, RemediationType remediationType, bool isPostProcess = false, CancellationToken cancellationToken = default);
    Task<ObjectRemediationActionDto?> GetActionById(string fileId, RemediationType remediationType, string actionId, CancellationToken cancellationToken = default);
    Task<List<ObjectRemediationActionDto>> GetAllActions(string fileId, CancellationToken cancellationToken = default);
    Task CleanupFileCache(string fileId, CancellationToken cancellationToken = default);
    Task<bool> InitializeHandlerQueue(string fileId, List<string> handlerIdentifiers, CancellationToken cancellationToken = default);
    Task<List<string>> GetHandlerQueue(string fileId, CancellationToken cancellationToken = default);
    Task UpdateHandlerQueue(string fileId, List<string> handlerIdentifiers, CancellationToken cancellationToken = default);
    /// <summary>
    /// The result is nullable, so callers must handle a file that has no recorded time.
    /// </summary>
    Task<DateTime?> GetRemediationLastModifiedTime(string fileId, CancellationToken cancellationToken = default);
}
