using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;

namespace jalridex.mdss.database.common;

/// <summary>
/// The tables of CommonDbContext without the tenant filter and without stamping a tenant on new
/// rows, for service-wide reads and writes.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DBContext")]
public sealed class CrossTenantCommonDbContext(DbContextOptions<CrossTenantCommonDbContext> options) : CommonDbContext(options);
