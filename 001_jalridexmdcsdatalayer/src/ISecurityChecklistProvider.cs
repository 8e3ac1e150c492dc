using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer;

/// <summary>
/// A set of commands specific to the management of security checklists
/// </summary>
public interface ISecurityChecklistProvider
{
    /// <summary>
    /// Get a security checklist by storage id
    /// </summary>
    /// <param name="storageId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<SecurityChecklist> GetByStorageId(string storageId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get a security checklist by its own id. GetByStorageId reaches the same record through the
    /// storage it belongs to, so callers that only know the storage should use that method instead
    /// of looking up the id first. The return is a task of SecurityChecklist, the same shape as
    /// GetByStorageId, and the cancellation token defaults to none, so callers may omit it. Delete,
    /// update and enable operations in this interface all key on this same checklist id, which
    /// makes it the handle to keep once a checklist has been fetched.
    /// </summary>
    Task<SecurityChecklist> GetById(string securityChecklistId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Remove security checklist by storage id
    /// </summary>
    /// <param name="storageId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<bool> DeleteByStorageId(string storageId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Remove security checklist by id
    /// </summary>
    /// <param name="securityChecklistId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<bool> DeleteById(string securityChecklistId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Add a new security checklist
    /// </summary>
    /// <param name="securityChecklist"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<bool> Add(SecurityChecklist securityChecklist, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update security checklist score by id
    /// </summary>
    /// <param name="securityChecklistId"></param>
    /// <param name="newScore"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<bool> UpdateScore(string securityChecklistId, double newScore, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update the last update time of a given security checklist
    /// </summary>
    /// <param name="securityChecklistId"></param>
    /// <param name="updateStarted"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<bool> UpdateLastUpdateTime(string securityChecklistId, DateTime updateStarted, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update a security checklist item
    /// </summary>
    /// <param name="securityChecklistId"></param>
    /// <param name="securityChecklistItem"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<bool> UpdateItem(string securityChecklistId, SecurityChecklistItem securityChecklistItem, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update the "isEnabled" state of the security checklist
    /// </summary>
    /// <param name="securityChecklistId"></param>
    /// <param name="isEnabled"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<bool> UpdateActivationState(string securityChecklistId, bool isEnabled, CancellationToken cancellationToken = default);

    /// <summary>
    /// Mark all security checklist items as enabled
    /// </summary>
    /// <param name="securityChecklistId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<bool> EnableAllSecurityChecklistItems(string securityChecklistId, CancellationToken cancellationToken = default);
}
