/*
 * Lists category codes: the first five take values 0 to 4, then numbering jumps to 6, leaving 5
 * unused. The trailing aliases reuse existing values, so Scanning and RealTimeProcessing both
 * equal ScanActivities (0).
 */
namespace jalridex.mdss.core.infrastructure;

public enum CategoryType
{
    ScanActivities,
    PostActions,
    StorageUnits,
    Authentication,
    Settings,
    Users = 6,
    SecurityChecklist = 7,
    Notifications = 8,
    GroupUnits = 9,
    AccountUnits = 10,
    Remediations = 11,
    Workflows = 12,
    Abac = 13,
    Reports = 14,
    ScanInventory = 15,
    // Names the workflow manager (061) uses.
    Remediation = Remediations, Scanning = ScanActivities, RealTimeProcessing = ScanActivities, Pipelines = Workflows,
}
