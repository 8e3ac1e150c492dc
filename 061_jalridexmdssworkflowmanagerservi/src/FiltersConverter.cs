/*
 * Maps filter settings between the transport object and the stored entity in both directions,
 * copying the minimum and maximum date-time and size bounds field by field.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service
{
    /// <summary>
    /// This class is used to convert FiltersDto to Filters
    /// </summary>
    internal static class FiltersConverter
    {
        /// <summary>
        /// Convert FiltersDto to Filters.
        /// </summary>
        /// <param name="filters"></param>
        /// <returns></returns>
        public static Filters Convert(this FiltersDto filters, string id, string workflowId)
        {
            // The id and workflow id come from the caller, not from the incoming object, so any id
            // the input carries is ignored here.
            return new()
            {
                Id = id,
                WorkflowId = workflowId,

                MaximumDateTime = filters.MaximumDateTime,
                MinimumDateTime = filters.MinimumDateTime,

                MinimumSize = filters.MinimumSize,
                MaximumSize = filters.MaximumSize
            };
        }

        public static FiltersDto ConvertToDto(this Filters filters)
        {
            // WorkflowId is not copied back, so the result holds only the id and the four bounds.
            return new()
            {
                Id = filters.Id,
                MaximumDateTime = filters.MaximumDateTime,
                MinimumDateTime = filters.MinimumDateTime,
                MinimumSize = filters.MinimumSize,
                MaximumSize = filters.MaximumSize
            };
        }
    }
}
