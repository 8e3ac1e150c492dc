/*
 * Converts a workflow's supported-technology statuses between entity and DTO forms for Dlp,
 * DeepCdr, SandBox and Metascan. Each direction returns null for a null input and otherwise builds
 * new objects for all four technologies.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal static class WorkflowSupportedTechnologiesConverter
{
    public static WorkflowSupportedTechnologiesDto ConvertToDto(this WorkflowSupportedTechnologies technologies)
    {
        // A null set of technologies maps to null. Once the set is present, each of the four
        // entries must be non-null because its Status is read directly.
        if (technologies == null)
        {
            return null;
        }

        // The enum casts keep the underlying numeric value, so TechnologyStatus and
        // TechnologyStatusDto must define matching numbers. A status of 2 on one side becomes 2 on
        // the other.
        var dto = new WorkflowSupportedTechnologiesDto
        {
            Dlp = new SupportedTechnologyDto
            {
                Status = (jalridex.mdss.core.infrastructure.TechnologyStatusDto)technologies.Dlp.Status,
            },
            DeepCdr = new SupportedTechnologyDto
            {
                Status = (jalridex.mdss.core.infrastructure.TechnologyStatusDto)technologies.DeepCdr.Status,
            },
            SandBox = new SupportedTechnologyDto
            {
                Status = (jalridex.mdss.core.infrastructure.TechnologyStatusDto)technologies.SandBox.Status,
            },
            Metascan = new SupportedTechnologyDto
            {
                Status = (jalridex.mdss.core.infrastructure.TechnologyStatusDto)technologies.Metascan.Status,
            },
        };

        return dto;
    }

    public static WorkflowSupportedTechnologies ConvertToEntity(this WorkflowSupportedTechnologiesDto technologies)
    {
        if (technologies == null)
        {
            return null;
        }

        // This reverses ConvertToDto under the same rules. Only Status is carried over, so
        // converting to DTO and back yields equal statuses.
        var entity = new WorkflowSupportedTechnologies
        {
            Dlp = new SupportedTechnology
            {
                Status = (jalridex.mdss.workflowmanager.service.TechnologyStatus)technologies.Dlp.Status,
            },
            DeepCdr = new SupportedTechnology
            {
                Status = (jalridex.mdss.workflowmanager.service.TechnologyStatus)technologies.DeepCdr.Status,
            },
            SandBox = new SupportedTechnology
            {
                Status = (jalridex.mdss.workflowmanager.service.TechnologyStatus)technologies.SandBox.Status,
            },
            Metascan = new SupportedTechnology
            {
                Status = (jalridex.mdss.workflowmanager.service.TechnologyStatus)technologies.Metascan.Status,
            },
        };

        return entity;
    }
}
