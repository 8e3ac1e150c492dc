/*
 * Stores and reads CoreScanResult rows through the ScanResults set of an EF Core context supplied
 * by the caller. Add goes through the change tracker and SaveChangesAsync, while Update and
 * DeleteById run set-based statements through extension methods that receive the tenant provider;
 * Add and the reads never use that provider. "Last" lookups pick the row with the greatest Id in
 * the database's ordering of that string column. Each write reports success as an affected-row
 * count above zero.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Npgsql;
using jalridex.mdcs.common;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.database.common
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
    public class CoreScanResultRepository : ICoreScanResultRepository
    {
        private readonly FilesDbContext _objectsDbContext;
        private readonly ITenantProvider _tenantProvider;
        public CoreScanResultRepository(FilesDbContext objectsDbContext, ITenantProvider tenantProvider)
        {
            _objectsDbContext = objectsDbContext;
            _tenantProvider = tenantProvider;
        }

        /// <summary>
        /// True when SaveChangesAsync writes one or more rows; the call also saves any other
        /// changes already pending on the same context.
        /// </summary>
        public async Task<bool> Add(CoreScanResult coreScanResult, CancellationToken cancellationToken = default)
        {
            _objectsDbContext.ScanResults.Add(coreScanResult);

            return await _objectsDbContext.SaveChangesAsync(cancellationToken) > 0;
        }

        /// <summary>
        /// Id is compared as text, not by insertion time; the result is detached, so edits to it
        /// are not saved later, and null means no match.
        /// </summary>
        public async Task<CoreScanResult?> GetLastByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default)
        {
            return await _objectsDbContext.ScanResults
                        .Where(o => o.ObjectIdentityId == objectIdentityId)
                        .OrderByDescending(o => o.Id)
                        .AsNoTracking()
                        .FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// False when no row has this id, because then the count is zero.
        /// </summary>
        public async Task<bool> Update(string id, Expression<Func<SetPropertyCalls<CoreScanResult>, SetPropertyCalls<CoreScanResult>>> updateDefinition, CancellationToken cancellationToken = default)
        {
            return await _objectsDbContext.ScanResults.Where(o => o.Id == id).ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken) > 0;
        }
        public async Task<bool> DeleteById(string scanResultId, CancellationToken cancellationToken = default)
        {
            return await _objectsDbContext.ScanResults.Where(s => s.Id == scanResultId).ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken) > 0;
        }

        /// <summary>
        /// Picks the same row as GetLastByObjectIdentityId but reads only three columns.
        /// </summary>
        public async Task<CoreScanResultHeader?> GetLastHeaderByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default)
        {
            return await _objectsDbContext.ScanResults
                 .Where(o => o.ObjectIdentityId == objectIdentityId)
                 .OrderByDescending(o => o.Id)
                 .Select(o => new CoreScanResultHeader(o.Id, o.LastUpdated, o.ScanInstanceUrl))
                 .FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Returns null when no row has this id.
        /// </summary>
        public async Task<CoreScanResult?> GetById(string id, CancellationToken cancellationToken = default)
        {
            return await _objectsDbContext.ScanResults
                .AsNoTracking()
                .FirstOrDefaultAsync(o => o.Id == id, cancellationToken);
        }
    }
}
