/*
 * Turns identity-service user events into log messages and publishes them through the shared
 * LogService base on the event bus. UserLogService fills CreateLogParameters and lets
 * UserLog.CreateLog build the message. UserTourLogService builds the LogMessageDto itself, with a
 * fixed template. Both pass their event bus factory and tenant provider straight to the base.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.logging.client;

namespace jalridex.mdss.identity.service;

internal sealed class UserLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
    : LogService(eventBusFactory, eventBusTenantProvider), IUserLogService
{
    public async Task LogAction(UserLogAction actionType, HandlerResponse response, UserInfo userInfoToLog, User? currentUser = null,
        UpdatedUserProperty? updatedUserProperty = null, UpdateUserDataParameters? updateUserDataParameters = null,
        CancellationToken cancellationToken = default)
    {
        // Severity follows the handler outcome: only an Ok result logs Information, and every
        // other result type logs Critical.
        var createLogParameters = new CreateLogParameters
        {
            Action = actionType,
            User = userInfoToLog,
            CurrentUser = currentUser,
            LogAuditLogLevel = response.Result == HandlerResponse.ResultType.Ok ? AuditLogLevel.Information : AuditLogLevel.Critical,
            UpdateUserDataParameters = updateUserDataParameters,
            UpdatedUserProperty = updatedUserProperty
        };

        await PublishAddLogEvent(UserLog.CreateLog(createLogParameters), cancellationToken);
    }

}

public sealed class UserTourLogService : LogService, IUserTourLogService
{
    public UserTourLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
        : base(eventBusFactory, eventBusTenantProvider) { }
    
    public async Task LogAction(UserInfo userInfo, UserTourType tourType, CancellationToken cancellationToken = default)
    {
        // Tour logs are always Information level and take their UTC timestamp when the message is
        // built.
        var logMessage = new LogMessageDto
        {
            Category = CategoryType.Users,
            LogType = LogType.TourFinalized,
            UserId = userInfo.UserId,
            UserName = userInfo.UserName,
            LogAuditLogLevel = AuditLogLevel.Information,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(userInfo.UserName, tourType)
        };

        await PublishAddLogEvent(logMessage, cancellationToken);
    }

    /// <summary>
    /// Tokens follow the placeholder order, so the username fills {UserName} and the enum member's
    /// name fills {TourType}.
    /// </summary>
    private static LogTemplate GetTemplateAndDetails(string username, UserTourType tourType) =>
        new()
        {
            Template = "User {UserName} finalized user tour {TourType}.",
            Tokens = [username, tourType.ToString()]
        };
}
