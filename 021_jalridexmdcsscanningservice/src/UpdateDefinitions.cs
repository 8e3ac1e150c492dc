/*
 * Builds the EF Core property setters for in-place updates of scan instances and scan pools. Each
 * setter falls back to the row's current column value, so a partial DTO updates only the fields it
 * supplies.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdcs.scanning.service;

internal sealed partial class UpdateScanInstancePipeline
{
    /// <summary>
    /// Sets only the fields the request carries; a blank URL or a null key or timeout keeps the stored value.
    /// </summary>
    private static Expression<Func<SetPropertyCalls<ScanInstance>, SetPropertyCalls<ScanInstance>>> GetUpdateDefinitions(UpdateScanInstanceDto scanInstance)
    {
        // The URL is normalized the same way as on create, so stored URLs keep one form.
        var url = string.IsNullOrWhiteSpace(scanInstance.Url) ? null : ScanInstanceConverter.NormalizeUrl(scanInstance.Url);
        var apiKey = scanInstance.ApiKey;
        var timeout = scanInstance.Timeout;
        // Plain locals are captured instead of the DTO, so the expression holds only the three
        // values it uses.
        return setters => setters
            .SetProperty(i => i.Url, i => url ?? i.Url)
            .SetProperty(i => i.ApiKey, i => apiKey ?? i.ApiKey)
            .SetProperty(i => i.Timeout, i => timeout ?? i.Timeout);
    }
}

internal partial class UpdateScanPoolCommandHandler
{
    /// <summary>
    /// Only a null name keeps the stored one; an empty string is written as given.
    /// </summary>
    private static Expression<Func<SetPropertyCalls<ScanPool>, SetPropertyCalls<ScanPool>>> GetUpdateDefinitions(UpdateScanPoolDto scanPool)
    {
        var name = scanPool.Name;
        return setters => setters.SetProperty(p => p.Name, p => name ?? p.Name);
    }
}
