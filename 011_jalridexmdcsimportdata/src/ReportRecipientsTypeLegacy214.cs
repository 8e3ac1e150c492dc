/*
 * Legacy report recipient choices; OwnerOnly is 0 and AllUsers 1 by default.
 */
namespace jalridex.mdcs.import.data;

public enum ReportRecipientsTypeLegacy214
{
    OwnerOnly,
    AllUsers,
}
