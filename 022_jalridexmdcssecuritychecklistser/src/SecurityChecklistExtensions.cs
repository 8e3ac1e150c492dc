/*
 * Query helpers over a checklist's items: one tells whether no item is enabled, and the others
 * split items by priority into separate lists, for example for priority-based scoring.
 */
using System.Collections.Generic;
using System.Linq;
using jalridex.mdcs.models;

namespace jalridex.mdcs.security.checklist.service
{
    internal static class SecurityChecklistExtensions
    {
        public static bool AreAllItemsDisabled(this SecurityChecklist securityChecklist)
        {
            // An empty Items collection returns true, since Any finds nothing. A null Items throws
            // from LINQ.
            return securityChecklist.Items.Any(item => item.IsEnabled) == false;
        }

        public static IReadOnlyCollection<SecurityChecklistItem> AllCritical(this SecurityChecklist securityChecklist)
        {
            // ToList materializes a snapshot, so items changed or added later are not reflected in
            // the returned collection.
            return securityChecklist.Items.Where(item => item.Priority == SecurityChecklistPriority.Critical).ToList();
        }

        public static IReadOnlyCollection<SecurityChecklistItem> AllMajor(this SecurityChecklist securityChecklist)
        {
            return securityChecklist.Items.Where(item => item.Priority == SecurityChecklistPriority.Major).ToList();
        }

        public static IReadOnlyCollection<SecurityChecklistItem> AllMinor(this SecurityChecklist securityChecklist)
        {
            return securityChecklist.Items.Where(item => item.Priority == SecurityChecklistPriority.Minor).ToList();
        }
    }
}
