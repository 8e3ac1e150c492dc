/*
 * Declares event-bus requests and RPC replies for user sign-in, creation, registration, deletion,
 * lookup, listing and bulk import. Requests extend EventBusInternalMessage and replies extend
 * RpcResponse. Create and delete requests carry the caller's id next to the target, and lookups
 * pair an input string with an enum that chooses the query. Import entries may bring an existing
 * password hash, salt and algorithm, and they keep a deprecated role field.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

#region Requests

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class AuthenticateUserRpcEvent : EventBusInternalMessage
{
    /// <summary>
    /// Both credentials are required plain strings carried in the message body.
    /// </summary>
    public required string UserName { get; set; }
    public required string Password { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class CreateUserEvent : EventBusInternalMessage
{
    public required CreateUserParameters CreateParameters { get; set; }
    /// <summary>
    /// The authenticated principal making the call — used for ABAC permission checks.
    /// </summary>
    public required string CurrentUserId { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class DeleteUserEvent : EventBusInternalMessage
{
    /// <summary>
    /// Holds two user ids: the one to remove and the caller making the request.
    /// </summary>
    public required string ToDeleteUserId { get; set; }
    public required string CurrentUserId { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class GetUserQueryRpcEvent : EventBusInternalMessage
{
    public required string Input { get; init; }
    public required QueryToCall QueryToCall { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class GetUsersRpcEvent : EventBusInternalMessage
{
    public required UsersQueryType Type { get; set; }
    /// <summary>
    /// All filter, paging and sort fields are nullable, so a sender sets only the ones it needs.
    /// </summary>
    public UserRole? FilterRole { get; set; }
    /// <summary>
    /// StartIndex and Count describe a page of results. Either may be left null.
    /// </summary>
    public int? StartIndex { get; set; }
    public int? Count { get; set; }
    public string? SearchTerm { get; set; }
    public OrderType? OrderType { get; set; }
    public OrderBy? OrderBy { get; set; }
    /// <summary>
    /// A nullable bool with three states: true, false or unset.
    /// </summary>
    public bool? IsExport { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
sealed class ImportUsersRpcEvent : EventBusInternalMessage
{
    public required IEnumerable<UserImportEntry> Users { get; init; }
}

/// <summary>
/// One row of a bulk import. Id is required, so the importer supplies each user's id.
/// </summary>
[Serializable]
sealed class UserImportEntry
{
    public required string Id { get; init; }
    public required string UserName { get; init; }
    public required string FullName { get; init; }
    public required string Email { get; init; }
    /// <summary>
    /// Marked obsolete with the error flag false, so code that reads or sets Role gets a warning
    /// but still compiles.
    /// </summary>
    [Obsolete("UserRole enum is deprecated. Use ABAC role bindings instead via AbacRepository and assign permissions through the /api/abac endpoints.", false)]
    public UserRole Role { get; init; }
    public string? SsoUserId { get; init; }
    public string? TenantId { get; init; }
    /// <summary>
    /// Hash, salt and algorithm are all nullable, so an entry may arrive with or without stored
    /// password data.
    /// </summary>
    public byte[]? PasswordHash { get; init; }
    public byte[]? PasswordSalt { get; init; }
    public PasswordHashAlgorithm? PasswordHashAlgorithm { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class RegisterUserEvent : EventBusInternalMessage
{
    public required RegisterUserParameters RegisterParameters { get; set; }
}

#endregion

#region Responses
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class AuthenticateUserRpcResponse : RpcResponse
{
    public string? FullName { get; set; }
    public string? Email { get; set; }
    public string? UserName { get; set; }
    /// <summary>
    /// The reply carries flat user fields and a full UserDto side by side, plus the new token pair
    /// with expiry times.
    /// </summary>
    public UserRole? Role { get; set; }
    /// <summary>
    /// User is init-only, while the other fields are settable after construction.
    /// </summary>
    public UserDto? User { get; init; }
    public string? UserId { get; set; }
    public string? AccessToken { get; set; }
    public DateTime? AccessTokenExpiryTime { get; set; }
    public string? RefreshToken { get; set; }
    public DateTime? RefreshTokenExpiryTime { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class CreateUserRpcResponse : RpcResponse
{
    public UserDto? CreatedUser { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class DeleteUserRpcResponse : RpcResponse
{
    public UserDto? RemovedUser { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class GetUserQueryRpcResponse : RpcResponse
{
    public UserDto? User { get; init; }
    /// <summary>
    /// These two flags are answered together with the lookup, beside the user itself.
    /// </summary>
    public bool IsOnlyLocalAdmin { get; init; }
    public bool IsAnyUserInDb { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class GetUsersRpcResponse : RpcResponse
{
    public IEnumerable<UserDto>? UserEntries { get; set; }
    /// <summary>
    /// TotalCount is a separate long, not derived from UserEntries, so it can differ from the
    /// number of entries returned.
    /// </summary>
    public long TotalCount { get; set; }
}
#endregion
