/*
 * Transfer counterpart of GeneratedReportNotificationsRecipientsType, with matching values.
 */
namespace jalridex.mdss.core.infrastructure;

public enum GeneratedReportNotificationsRecipientsTypeDto
{
    OwnerOnly, 
    AllRegisteredUsers
}
