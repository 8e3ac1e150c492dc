using jalridex.mdcs.models;
using Infra = jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Converts the stored models the auditors hold to the DTOs the logging client takes.
    /// Enums are converted by member name.
    /// </summary>
    internal static class AuditorDtoConverter
    {
        internal static Infra.UserDto ToLogDto(this User user) => new()
        {
            Id = user.Id,
            UserName = user.UserName,
            FullName = user.FullName,
            Email = user.Email,
#pragma warning disable CS0618
            Role = Enum.TryParse(user.Role.ToString(), out Infra.UserRole role) ? role : Infra.UserRole.None
#pragma warning restore CS0618
        };

        internal static Infra.ApiKeyDto? ToLogDto(this ApiKey? apiKey) => apiKey == null ? null : new()
        {
            Id = apiKey.Id,
            Value = apiKey.Value,
            CreatedAt = apiKey.CreatedAt,
            UserId = (apiKey.Details as ApiKeyUserDetails)?.UserId
        };

        internal static TEnum ToLogEnum<TEnum>(this Enum value) where TEnum : struct, Enum =>
            Enum.Parse<TEnum>(value.ToString());
    }
}
