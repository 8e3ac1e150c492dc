/*
 * Converts API key entities to DTOs and builds new entities from add requests, copying the same
 * seven fields one to one.
 */
using jalridex.mdss.database.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

public static class ApiKeyMapperExtensions
{
    internal static ApiKeyDto? ToDto(this ApiKey apiKey)
    {
        if (apiKey == null)
            return null;

        return new ApiKeyDto
        {
            Id = apiKey.Id,
            Value = apiKey.Value,
            Scope = apiKey.Scope,
            Type = apiKey.Type,
            CreatedAt = apiKey.CreatedAt,
            UserId = apiKey.UserId,
            TenantId = apiKey.TenantId
        };
    }

    internal static IEnumerable<ApiKeyDto>? ToDtos(this IEnumerable<ApiKey> apikeys)
    {
        if (apikeys == null)
            return null;

        // Null elements map to null items because ToDto checks for null; the mapping runs only on
        // enumeration.
        return apikeys.Select(x => x.ToDto());
    }

    /// <summary>
    /// The Id is always a fresh version 7 GUID string, which is time-ordered; the add request
    /// carries no Id of its own.
    /// </summary>
    internal static ApiKey ToEntity(this AddApiKeyDto apiKey)
        => new ApiKey
        {
            Id = Guid.CreateVersion7().ToString(),
            Value = apiKey.Value,
            Scope = apiKey.Scope,
            Type = apiKey.Type,
            CreatedAt = apiKey.CreatedAt,
            UserId = apiKey.UserId,
            TenantId = apiKey.TenantId
        };
}
