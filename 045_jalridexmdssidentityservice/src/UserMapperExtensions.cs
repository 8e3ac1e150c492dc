/*
 * Maps user entities to DTOs in two forms. The plain form omits password data. The full form also
 * copies the password hash, salt and algorithm for SSO import or migration. Role names come from
 * the optional roles argument, not from the user entity, so with no roles the list is empty rather
 * than null.
 */
using jalridex.mdss.database.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

public static class UserMapperExtensions
{
    internal static UserDto? ToDtoNullable(this User user, IEnumerable<Role>? roles = null)
    {
        // A null user gives null, which lets ToDtos map sequences that contain null entries.
        return user == null ? null : user.ToDto(roles);
    }

    internal static UserDto ToDto(this User user, IEnumerable<Role>? roles = null)
    {
        return new UserDto
        {
            Id = user.Id,
            UserName = user.UserName,
            FullName = user.FullName,
            Email = user.Email,
            Role = user.Role,
            TenantId = user.TenantId,
            SsoUserId = user.SsoUserId,
            Roles = roles?.Select(r => r.Name).ToList() ?? []
        };
    }

    /// <summary>
    /// The collection mappers pass no roles, so every resulting Roles list is empty; ToFullDtos
    /// behaves the same way.
    /// </summary>
    internal static IEnumerable<UserDto>? ToDtos(this IEnumerable<User>? users)
    {
        return users?.Select(u => u.ToDtoNullable());
    }

    /// <summary>
    /// Converts User entity to UserDto including password fields for SSO import/migration
    /// </summary>
    internal static UserDto ToFullDto(this User user, IEnumerable<Role>? roles = null)
    {
        // The nullable algorithm value is cast to int?, so the DTO carries its numeric value and a
        // missing algorithm stays null.
        return new UserDto
        {
            Id = user.Id,
            UserName = user.UserName,
            FullName = user.FullName,
            Email = user.Email,
            Role = user.Role,
            TenantId = user.TenantId,
            SsoUserId = user.SsoUserId,
            Roles = roles?.Select(r => r.Name).ToList() ?? [],
            PasswordHash = user.PasswordHash,
            PasswordSalt = user.PasswordSalt,
            PasswordHashAlgorithm = user.PasswordHashAlgorithm.HasValue ? (int?)user.PasswordHashAlgorithm : null
        };
    }

    /// <summary>
    /// Converts User entity collection to UserDto collection including password fields for SSO import/migration
    /// </summary>
    internal static IEnumerable<UserDto>? ToFullDtos(this IEnumerable<User>? users)
    {
        // Unlike ToDtos, every element must be non-null, because ToFullDto has no null check; the
        // mapping runs only on enumeration.
        return users?.Select(u => u.ToFullDto());
    }
}
