/*
 * Report notification recipients: OwnerOnly (0, the default) or AllRegisteredUsers (1).
 */
namespace jalridex.mdcs.api.gateway
{
    public enum GeneratedReportNotificationsRecipientsTypeDto
    {
        OwnerOnly = 0,
        AllRegisteredUsers = 1
    }
}
