/*
 * Who receives generated-report notifications: only the report owner, or all registered users.
 */
namespace jalridex.mdcs.models;

public enum GeneratedReportNotificationsRecipientsType
{
    OwnerOnly,
    AllRegisteredUsers
}
