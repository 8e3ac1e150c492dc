using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.database.common;

public sealed class CoreEnginesInformationRepository : ICoreEnginesInformationRepository
{
    private readonly FilesDbContext _filesDbContext;
    private readonly ITenantProvider _tenantProvider;

    public CoreEnginesInformationRepository(FilesDbContext objectDbContext, ITenantProvider tenantProvider)
    {
        _filesDbContext = objectDbContext;
        _tenantProvider = tenantProvider;
    }

    /// <summary>
    /// Since we use FilesDbContext which also provides a ScanResults property 
    /// The save changes would also duplicate and insert ScanResults, eventually raising a conflict 
    /// We need to execut a RAW SQL to avoid any conflicts
    /// </summary>
    /// <returns>The unique hash of the inserted engines information, which also acts as the identifier</returns>
    public async Task<string> AddIfNotExists(CoreEnginesInformation coreEnginesInformation,
        CancellationToken cancellationToken = default)
    {
        // A null serialization becomes an empty string, which the jsonb cast would then receive.
        var enginesJson = JsonParser<IEnumerable<CoreEngine>>.Serialize(coreEnginesInformation.Engines) ?? string.Empty;
        // One timestamp fills both LastUpdated and CreatedAt so they are equal on insert.
        var now = DateTime.UtcNow;

        // Data Anomaly Update Semantics: Write-Once DO NOTHING
        // This is idempotent and will not error if the record already exists.
        if (EnvironmentVariable.MultiTenantEnabled)
        {
            // The tenant column is written only when multi-tenancy is on; the conflict key is the
            // hash alone, so a hash inserted by one tenant blocks inserts by others.
            await _filesDbContext.Database.ExecuteSqlRawAsync(
                                """
                                INSERT INTO core_engines_information ("CoreEnginesHash", "Engines", "LastUpdated", "CreatedAt", "TenantId")
                                                  VALUES ({0}, {1}::jsonb, {2}, {3}, {4})
                                                  ON CONFLICT ("CoreEnginesHash") DO NOTHING
                                """,
                [
                    coreEnginesInformation.CoreEnginesHash,
                    enginesJson,
                    now,
                    now,
                    _tenantProvider.TenantId
                ],
                cancellationToken);
        }
        else
        {
            await _filesDbContext.Database.ExecuteSqlRawAsync(
                                """
                                INSERT INTO core_engines_information ("CoreEnginesHash", "Engines", "LastUpdated", "CreatedAt")
                                                  VALUES ({0}, {1}::jsonb, {2}, {3})
                                                  ON CONFLICT ("CoreEnginesHash") DO NOTHING
                                """,
                [
                    coreEnginesInformation.CoreEnginesHash,
                    enginesJson,
                    now,
                    now
                ],
                cancellationToken);
        }

        // The hash is returned whether the row was inserted or already existed, since DO NOTHING
        // reports no difference here.
        return coreEnginesInformation.CoreEnginesHash;

    }
}
