/*
 * Declares async logging of a user's interaction with a given tour type.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

public interface IUserTourLogService
{
    Task LogAction( UserInfo userInfo, UserTourType tourType, CancellationToken cancellationToken = default);
}
