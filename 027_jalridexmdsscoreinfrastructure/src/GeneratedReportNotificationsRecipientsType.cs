/*
 * Who receives generated-report notifications: only the owner or every registered user.
 */
namespace jalridex.mdss.core.infrastructure;

public enum GeneratedReportNotificationsRecipientsType
{
    OwnerOnly,
    AllRegisteredUsers,
}
