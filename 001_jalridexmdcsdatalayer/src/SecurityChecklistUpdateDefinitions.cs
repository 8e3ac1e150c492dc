/*
 * Builds update definitions for a security checklist document. They set its last update time, its
 * score, its enabled flag, a single matched item, or the enabled flag of every item.
 */
using System;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    internal static class SecurityChecklistUpdateDefinitions
    {
        private const int FirstOccurrence = -1;

        public static UpdateDefinition<SecurityChecklist> SecurityChecklistLastUpdateTime(DateTime lastUpdate)
        {
            return Builders<SecurityChecklist>.Update.Set(e => e.LastUpdateTime, lastUpdate);
        }

        public static UpdateDefinition<SecurityChecklist> SecurityChecklistScore(double score)
        {
            return Builders<SecurityChecklist>.Update.Set(e => e.Score, score);
        }

        /// <summary>
        /// Replaces the whole array element that the update's filter matched. That filter must
        /// include a condition on Items for MongoDB to resolve the position.
        /// </summary>
        public static UpdateDefinition<SecurityChecklist> SecurityChecklistItem(SecurityChecklistItem securityChecklistItem)
        {
            // Driver 2.x's LINQ3 writes the positional "$" as FirstMatchingElement(); it rejects index -1.
            return Builders<SecurityChecklist>.Update.Set(e => e.Items.FirstMatchingElement(), securityChecklistItem);
        }

        public static UpdateDefinition<SecurityChecklist> UpdateActivationState(bool isEnabled)
        {
            return Builders<SecurityChecklist>.Update.Set(e => e.IsEnabled, isEnabled);
        }

        /// <summary>
        /// The all-positional $[] sets IsEnabled to true on every element of Items, and leaves the
        /// checklist's own IsEnabled as it is.
        /// </summary>
        public static UpdateDefinition<SecurityChecklist> EnableAllSecurityChecklistItems()
        {
            return Builders<SecurityChecklist>.Update.Set("Items.$[].IsEnabled", true);
        }
    }
}
