/*
 * Reads and writes certificates in the cross-tenant common context. It offers a full untracked
 * listing, an insert saved through the change tracker, and an update by Id run through the audited
 * extension with the tenant provider. Both writes return true only when at least one row changed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public sealed class CertificateRepository : ICertificateRepository
{
    private readonly CrossTenantCommonDbContext _crossTenantCommonDbContext;
    private readonly ITenantProvider _tenantProvider;

    public CertificateRepository(CrossTenantCommonDbContext crossTenantCommonDbContext, ITenantProvider tenantProvider)
    {
        _crossTenantCommonDbContext = crossTenantCommonDbContext;
        _tenantProvider = tenantProvider;
    }

    public async Task<IEnumerable<Certificate>> GetAll(CancellationToken cancellationToken = default)
    {
        // Loads the whole table with no filter or paging and untracked, so the returned
        // certificates are not saved back by this context.
        return await _crossTenantCommonDbContext.Certificates.AsNoTracking().ToListAsync(cancellationToken);
    }
    
    public async Task<bool> Update(string id,
        Expression<Func<SetPropertyCalls<Certificate>, SetPropertyCalls<Certificate>>> updateDefinition,
        CancellationToken cancellationToken = default)
    {
        return await _crossTenantCommonDbContext.Certificates.Where(o => o.Id == id)
                   .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken) > 0;
    }
    
    public async Task<bool> Add(Certificate certificate, CancellationToken cancellationToken = default)
    {
        _crossTenantCommonDbContext.Certificates.Add(certificate);
        // Saves all changes pending in the shared context, not just this certificate.
        return await _crossTenantCommonDbContext.SaveChangesAsync(cancellationToken) > 0;
    }
}
