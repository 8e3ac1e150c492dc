/*
 * Maps auth tokens between entity and DTO in both directions, with a null-tolerant variant and a
 * non-null variant for single tokens.
 */
using jalridex.mdss.database.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

public static class AuthTokenMapperExtensions
{
    /// <summary>
    /// Returns null for a null token; otherwise the result matches ToDto.
    /// </summary>
    internal static AuthTokenDto? ToDtoNullable(this AuthToken token)
    {
        if (token == null)
            return null;

        return new AuthTokenDto
        {
            Id = token.Id,
            UserId = token.UserId,
            TokenType = token.TokenType,
            TokenString = token.TokenString,
            Expires = token.Expires,
            TenantId = token.TenantId
        };
    }

    /// <summary>
    /// There is no null check, so a null token throws NullReferenceException as soon as a property
    /// is read.
    /// </summary>
    internal static AuthTokenDto ToDto(this AuthToken token)
    {
        return new AuthTokenDto
        {
            Id = token.Id,
            UserId = token.UserId,
            TokenType = token.TokenType,
            TokenString = token.TokenString,
            Expires = token.Expires,
            TenantId = token.TenantId
        };
    }

    /// <summary>
    /// Uses ToDto, not ToDtoNullable, so every element must be non-null; the mapping is deferred
    /// until enumeration.
    /// </summary>
    internal static IEnumerable<AuthTokenDto>? ToDtos(this IEnumerable<AuthToken>? tokens)
    {
        if (tokens == null)
            return null;

        return tokens.Select(u => u.ToDto());
    }

    /// <summary>
    /// The DTO's Id is ignored and a new version 7 GUID is assigned, so mapping a DTO that was read
    /// earlier back to an entity gives a different Id.
    /// </summary>
    internal static AuthToken ToEntity(this AuthTokenDto token)
        => new AuthToken
        {
            Id = Guid.CreateVersion7().ToString(),
            UserId = token.UserId,
            TokenType = token.TokenType,
            TokenString = token.TokenString,
            Expires = token.Expires,
            TenantId = token.TenantId
        };
}
