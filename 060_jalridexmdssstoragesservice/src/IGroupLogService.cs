/*
 * Declares the group audit-log contract: each method takes the affected GroupDto and a UserInfo,
 * with one method each for adding, updating and removing a group.
 */
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

internal interface IGroupLogService
{
    Task LogAddGroup(GroupDto group, UserInfo user, CancellationToken cancellationToken = default);
    Task LogUpdateGroup(GroupDto group, UserInfo user, CancellationToken cancellationToken = default);
    Task LogRemoveGroup(GroupDto group, UserInfo user, CancellationToken cancellationToken = default);
}
