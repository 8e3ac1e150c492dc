/*
 * Reads and writes GroupSql rows through one StoragesDbContext shared by all of its methods.
 * Lookup by id uses FindAsync and returns a tracked entity; the name, list and count reads use
 * AsNoTracking, so their results are detached. Add goes through the change tracker and
 * SaveChangesAsync, while Update and Delete run id-filtered statements through extension calls
 * that receive the ITenantProvider. Each write reports true when at least one row was affected.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

using jalridex.mdcs.common;

using System.Linq.Expressions;

namespace jalridex.mdss.storages.service;

internal sealed class GroupRepository : IGroupRepository
{
    private StoragesDbContext _storagesDbContext;
    private readonly ITenantProvider _tenantProvider;

    public GroupRepository(StoragesDbContext storagesDbContext, ITenantProvider tenantProvider)
    {
        _storagesDbContext = storagesDbContext;
        _tenantProvider = tenantProvider;
    }

    public async Task<GroupSql?> GetById(string groupId, CancellationToken cancellationToken = default)
    {
        // FindAsync looks among entities this context already tracks before querying, so a group
        // loaded earlier comes back with any unsaved changes.
        return await _storagesDbContext.Groups.FindAsync(new object[] { groupId }, cancellationToken);
    }

    public async Task<GroupSql?> GetByName(string name, CancellationToken cancellationToken = default)
    {
        // No ordering is applied, so when several groups share a name, the database decides which
        // one is returned.
        return await _storagesDbContext.Groups.AsNoTracking().FirstOrDefaultAsync(e => object.Equals(e.Name, name), cancellationToken);
    }

    public async Task<IEnumerable<GroupSql>> GetAll(CancellationToken cancellationToken = default)
    {
        return await _storagesDbContext.Groups.AsNoTracking().ToListAsync(cancellationToken);
    }

    public async Task<int> CountAll(CancellationToken cancellationToken = default)
    {
        return await _storagesDbContext.Groups.AsNoTracking().CountAsync(cancellationToken);
    }

    public async Task<bool> Add(GroupSql group, CancellationToken cancellationToken = default)
    {
        _storagesDbContext.Groups.Add(group);
        // SaveChangesAsync writes every pending change in this context, not just the new group;
        // true means at least one row was written.
        return await _storagesDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> Update(string id, Expression<Func<SetPropertyCalls<GroupSql>, SetPropertyCalls<GroupSql>>> updateDefinition, CancellationToken cancellationToken = default)
    {
        var rows = await _storagesDbContext.Groups
             .Where(u => u.Id == id)
             .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken);

        return rows > 0;
    }

    public async Task<bool> Delete(string groupId, CancellationToken cancellationToken = default)
    {
        var rows = await _storagesDbContext.Groups
               .Where(b => b.Id == groupId)
               .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);

        return rows > 0;
    }
}
