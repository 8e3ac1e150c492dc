/*
 * Maps security checklist items to DTOs, either one at a time or as a sequence.
 */
using jalridex.mdcs.models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalridex.mdcs.api.gateway
{
    internal static class SecurityChecklistItemToSecurityChecklistItemDtoConverter
    {
        public static IEnumerable<SecurityChecklistItemDto>? Convert(IEnumerable<SecurityChecklistItem> securityChecklistItems)
        {
            // A null sequence gives null, not an empty sequence.
            if (securityChecklistItems == null)
            {
                return null;
            }

            // Deferred projection through the single-item overload. Items convert on enumeration,
            // and a null item throws at that point.
            return securityChecklistItems.Select(Convert);
        }

        /// <summary>
        /// Copies all seven fields unchanged.
        /// </summary>
        public static SecurityChecklistItemDto Convert(SecurityChecklistItem item)
        {
            return new SecurityChecklistItemDto
            {
                Id = item.Id,
                Title = item.Title,
                IsEnabled = item.IsEnabled,
                Status = item.Status,
                Priority = item.Priority,
                HowToFixLink = item.HowToFixLink,
                FailureReason = item.FailureReason
            };
        }
    }
}
