/*
 * Declares one async logging call that takes the action, the handler response and the user to log;
 * the current user, changed property and update parameters are optional.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

internal interface IUserLogService
{
    Task LogAction(
        UserLogAction actionType,
        HandlerResponse response,
        UserInfo userInfoToLog,
        User? currentUser = null,
        UpdatedUserProperty? updatedUserProperty = null,
        UpdateUserDataParameters? updateUserDataParameters = null,
        CancellationToken cancellationToken = default);
}
