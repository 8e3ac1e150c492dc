/*
 * Converts stored group records to group DTOs, copying only ID, name and description; null input
 * gives null, and the sequence form maps lazily through the single-record overload.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.storages.service
{
    public static class GroupMapperExtensions
    {
        internal static GroupDto? ToDto(this GroupSql groupsql)
        {
            if (groupsql != null)
            {
                return new GroupDto
                {
                    Id = groupsql.Id,
                    Name = groupsql.Name,
                    Description = groupsql.Description
                };
            }

            return null;
        }


        internal static IEnumerable<GroupDto> ToDto(this IEnumerable<GroupSql> groupsSql)
        {
            if (groupsSql != null)
            {
                return groupsSql.Select(g => g.ToDto()!);
            }

            // A null sequence comes back as null despite the non-null return type.
            return null!;
        }
    }
}
