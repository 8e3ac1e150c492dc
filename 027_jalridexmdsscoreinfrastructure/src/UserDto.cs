/*
 * Serializable user account record with identity fields, role information and optional password
 * hash material; the password members are dropped from JSON output when null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace jalridex.mdss.core.infrastructure
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
    [Serializable]
    public sealed class UserDto
    {
        public required string Id { get; set; }

        public required string UserName { get; set; }

        public required string FullName { get; set; }

        public required string Email { get; set; }

        [Obsolete("Use Roles instead. This property will be removed in a future version.")]
        public UserRole Role { get; set; }

        /// <summary>
        /// Defaults to an empty list, so a user built without roles has none rather than null.
        /// </summary>
        public IList<string> Roles { get; init; } = new List<string>();

        public string? TenantId { get; set; }

        public string? SsoUserId { get; set; }


        /// <summary>
        /// WhenWritingNull makes System.Text.Json omit this member, and each of the two after it,
        /// when its value is null.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public byte[]? PasswordHash { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public byte[]? PasswordSalt { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? PasswordHashAlgorithm { get; set; }
    }
}
