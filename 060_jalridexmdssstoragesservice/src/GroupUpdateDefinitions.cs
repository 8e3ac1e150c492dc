/*
 * Gives EF Core's bulk ExecuteUpdate the chain that copies a GroupSql's Name and Description onto
 * the matched rows.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.storages.service;

internal static class GroupUpdateDefinitions
{
    public static Expression<Func<SetPropertyCalls<GroupSql>, SetPropertyCalls<GroupSql>>> Update(GroupSql group) =>
        s => s.SetProperty(x => x.Name, group.Name).SetProperty(x => x.Description, group.Description);
}
