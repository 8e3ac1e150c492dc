/*
 * Turns a set of CoreEngine records into one SHA-256 fingerprint, given as uppercase hex. GetHash
 * sorts the records, joins their fields into one string and passes it to BuildInput. BuildInput
 * may prefix a tenant id before the string is hashed.
 */
using System.Security.Cryptography;
using System.Text;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.database.common;

public static class CoreEnginesExtensions
{
    /// <summary>
    /// Because the records are sorted first, the same records in any order give the same hash.
    /// Duplicates each add a segment, so they change it. A null or empty sequence hashes the bare
    /// tenant input. For example, with multi-tenancy off, one engine with no id, name "A", version
    /// "1", db "2" and time "t" hashes the string "|A|1|2|t;".
    /// </summary>
    public static string GetHash(this IEnumerable<CoreEngine>? coreEngines, string? tenantId = null)
    {
        List<CoreEngine>? list = coreEngines?.ToList();
        if (list == null || list.Count == 0)
        {
            string input = BuildInput(string.Empty, tenantId);
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(hash);
        }

        // All five fields take part in sorting, so records that differ in any field have a fixed
        // relative order.
        IOrderedEnumerable<CoreEngine> sorted = list
            .OrderBy(e => e.EngineId)
            .ThenBy(e => e.EngineName)
            .ThenBy(e => e.EngineVersion)
            .ThenBy(e => e.DbVersion)
            .ThenBy(e => e.DefinitionTime);

        var builder = new StringBuilder();
        foreach (CoreEngine? e in sorted)
        {
            builder
                .Append(e.EngineId ?? string.Empty)
                .Append('|')
                .Append(e.EngineName)
                .Append('|')
                .Append(e.EngineVersion)
                .Append('|')
                .Append(e.DbVersion)
                .Append('|')
                .Append(e.DefinitionTime)
                .Append(';');
        }

        string inputStr = BuildInput(builder.ToString(), tenantId);
        byte[] hashBytes = SHA256.HashData(Encoding.UTF8.GetBytes(inputStr));

        return Convert.ToHexString(hashBytes);
    }

    private static string BuildInput(string enginesInput, string? tenantId)
    {
        // The tenant goes into the hash only when both the flag is on and the id has text. For
        // tenant "x", the example string becomes "x||A|1|2|t;", and an empty engine list becomes
        // "x|".
        if (EnvironmentVariable.MultiTenantEnabled && !string.IsNullOrWhiteSpace(tenantId))
        {
            return tenantId + "|" + enginesInput;
        }

        return enginesInput;
    }
}
