/*
 * Adds a helper that turns a group DTO into a structured log template, passing the group's name
 * and ID as separate template arguments.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
    public static class GroupExtension
    {
        public static TemplateLog GetLogInfo(this GroupDto group)
        {
            return new TemplateLog("(name: {groupName};  ID: {groupId})", group.Name, group.Id);
        }
    }
}
