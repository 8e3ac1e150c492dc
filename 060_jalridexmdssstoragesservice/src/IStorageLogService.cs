/*
 * Declares the storage audit-log contract, with each method taking the affected NewStorage and a
 * UserInfo, plus a StorageLogAction enum with one value per kind of change.
 */
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

public enum StorageLogAction
{
    Add,
    Update,
    Delete
}

// Storage Audit Log
public interface IStorageLogService
{
    Task LogAddStorage(NewStorage storage, UserInfo user, CancellationToken cancellationToken = default);
    Task LogRemoveStorage(NewStorage storage, UserInfo user, CancellationToken cancellationToken = default);
    Task LogUpdateStorage(NewStorage storage, UserInfo user, CancellationToken cancellationToken = default);
}
