/*
 * Gives data access to event records through an injected EF Core context. Reads return untracked
 * lists, inserts are saved at once, and deletes run as statements filtered by id. The tenant
 * provider is stored only for the delete path, which hands it to ExecuteTenantDeleteAsync; reads
 * and inserts do not reference it directly.
 */
using Microsoft.EntityFrameworkCore;
using Npgsql;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common
{
    public sealed class EventsRepository : IEventsRepository
    {
        private readonly CommonDbContext _commonDbContext;
        private readonly ITenantProvider _tenantProvider;
        public EventsRepository(CommonDbContext commonDbContext, ITenantProvider tenantProvider)
        {
            _commonDbContext = commonDbContext;
            _tenantProvider = tenantProvider;
        }

        public async Task<IEnumerable<MdssEvent>> GetAll(CancellationToken cancellationToken = default)
        {
            // Without tracking, edits made to the returned objects are not written by later
            // SaveChangesAsync calls.
            return await _commonDbContext.Events.AsNoTracking().ToListAsync(cancellationToken);
        }

        public async Task<IEnumerable<MdssEvent>> GetByEventName(string eventName, CancellationToken cancellationToken = default)
        {
            return await _commonDbContext.Events
                .AsNoTracking()
                .Where(e => e.EventName == eventName)
                .ToListAsync(cancellationToken);
        }

        public async Task<bool> Add(MdssEvent eventSql, CancellationToken cancellationToken = default)
        {
            _commonDbContext.Events.Add(eventSql);
            // SaveChangesAsync writes every pending change in the shared context, not only this
            // entity, so the count can include other rows.
            var rows = await _commonDbContext.SaveChangesAsync(cancellationToken);
            return rows > 0;
        }

        public async Task<bool> AddRange(IEnumerable<MdssEvent> eventSqls, CancellationToken cancellationToken = default)
        {
            _commonDbContext.Events.AddRange(eventSqls);
            var rows = await _commonDbContext.SaveChangesAsync(cancellationToken);
            return rows > 0;
        }

        public async Task<MdssEvent> GetById(string id, CancellationToken cancellationToken = default)
        {
            // FindAsync returns an already tracked instance before querying, and yields null when
            // no row matches; unlike the list reads, this result is tracked.
            var item = await _commonDbContext.Events.FindAsync(new object[] { id }, cancellationToken);
            return item;
        }

        public async Task<bool> Delete(string id, CancellationToken cancellationToken = default)
        {
            // The predicate runs in the database without loading entities, and a zero count means
            // no row was deleted.
            var entity = await _commonDbContext.Events.Where(e => e.Id == id).ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
            return entity > 0;
        }
    }
}
