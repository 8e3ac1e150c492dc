/*
 * Turns a checklist into a weighted pass percentage between 0 and 100. Only enabled items count,
 * weighted by category, and the result is passed points divided by possible points, rounded.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.security.checklist.service
{
    internal sealed class SecurityChecklistScoreCalculator : ISecurityChecklistScoreCalculator
    {
        /// <summary>
        /// These are the category weights: a critical item counts 1.5 times as much as a minor one,
        /// and a major item 1.25 times.
        /// </summary>
        private static float CriticalItemScore => 15;
        private static float MajorItemScore => 12.5f;
        private static float MinorItemScore => 10;

        public double GetScore(SecurityChecklist securityChecklist)
        {
            // When every item is disabled the result is 0, which also avoids dividing by a zero
            // total.
            if (securityChecklist.AreAllItemsDisabled())
            {
                return 0;
            }
            var criticalItemsEnabled = securityChecklist.AllCritical();
            var majorItemsEnabled = securityChecklist.AllMajor();
            var minorItemsEnabled = securityChecklist.AllMinor();

            int criticalItemsEnabledCount = criticalItemsEnabled.Count(item => item.IsEnabled);
            int majorItemsEnabledCount = majorItemsEnabled.Count(item => item.IsEnabled);
            int minorItemsEnabledCount = minorItemsEnabled.Count(item => item.IsEnabled);

            // Passes are counted over enabled items only, the same items the enabled counts
            // count.
            var passedCriticalItemsCount = criticalItemsEnabled.Count(item => item.IsEnabled && item.Status == SecurityChecklistItemStatus.Passed);
            var passedMajorItemsCount = majorItemsEnabled.Count(item => item.IsEnabled && item.Status == SecurityChecklistItemStatus.Passed);
            var passedMinorItemsCount = minorItemsEnabled.Count(item => item.IsEnabled && item.Status == SecurityChecklistItemStatus.Passed);

            var sumUpItemsEnabled = criticalItemsEnabledCount * CriticalItemScore + majorItemsEnabledCount * MajorItemScore + minorItemsEnabledCount * MinorItemScore;
            var sumUpPassedItems = passedCriticalItemsCount * CriticalItemScore + passedMajorItemsCount * MajorItemScore + passedMinorItemsCount * MinorItemScore;
            // Example: 2 critical, 1 major and 1 minor item are enabled, and one critical and the
            // minor item passed. The total is 30 + 12.5 + 10 = 52.5, and the passed points are 15
            // + 10 = 25. Then 25 / 52.5 * 100 = 47.6, which rounds to 48. Math.Round sends an
            // exact .5 to the even neighbour, so 62.5 becomes 62.
            var finalScore = Math.Round(sumUpPassedItems / sumUpItemsEnabled * 100);

            return finalScore;
        }
    }
}
