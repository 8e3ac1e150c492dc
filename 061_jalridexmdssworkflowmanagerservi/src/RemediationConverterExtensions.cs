/*
 * Converts remediation settings between the transport object and the stored entity, and merges a
 * partial update into an existing entity. The two full conversions copy the same six fields in
 * each direction. The update conversion builds a new entity instead of changing the one passed in.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service
{
    /// <summary>
    /// This class extends method for Remediation
    /// </summary>
    internal static class RemediationConverterExtensions
    {
        /// <summary>
        /// Convert RemediationDto to Remediation
        /// </summary>
        /// <param name="remediationDto"></param>
        /// <returns></returns>
        public static Remediation ConvertToEntity(this RemediationDto remediationDto)
        {
            // Every field is taken directly from the input, with no defaults or checks applied.
            return new()
            {
                Id = remediationDto.Id,
                WorkflowId = remediationDto.WorkflowId,
                IsEnabled = remediationDto.IsEnabled,
                Configuration = remediationDto.Configuration,
                Type = remediationDto.Type,
                HandlingType = remediationDto.HandlingType,
            };
        }

        /// <summary>
        /// Convert Remediation to RemediationDto
        /// </summary>
        /// <param name="remediation"></param>
        /// <returns></returns>
        public static RemediationDto ConvertToDto(this Remediation remediation)
        {
            return new()
            {
                Id = remediation.Id,
                WorkflowId = remediation.WorkflowId,
                IsEnabled = remediation.IsEnabled,
                Configuration = remediation.Configuration,
                Type = remediation.Type,
                HandlingType = remediation.HandlingType
            };
        }

        /// <summary>
        /// Convert UpdateRemediationDto to Remediation
        /// </summary>
        /// <param name="updateRemediationDto"></param>
        /// <param name="remediation"></param>
        /// <returns></returns>
        public static Remediation Convert(this UpdateRemediationDto updateRemediationDto, Remediation remediation)
        {
            // Each field takes the update's value when it isn't null and otherwise falls back to
            // the existing entity, so null means "leave unchanged" and no field can be cleared to
            // null this way. The id always comes from the existing entity. For example, an update
            // with only IsEnabled set to false keeps the old workflow id, configuration, type and
            // handling type.
            return new Remediation
            {
                Id = remediation.Id,
                WorkflowId = updateRemediationDto.WorkflowId ?? remediation.WorkflowId,
                IsEnabled = updateRemediationDto.IsEnabled ?? remediation.IsEnabled,
                Configuration = updateRemediationDto.Configuration ?? remediation.Configuration,
                Type = updateRemediationDto.Type ?? remediation.Type,
                HandlingType = updateRemediationDto.HandlingType ?? remediation.HandlingType
            };
        }
    }
}
