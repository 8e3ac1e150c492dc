/*
 * Defines the reply returned for attribute-based access control queries and the serializable data
 * objects it carries. AbacQueryRpcResponse extends RpcResponse with separate optional slots for
 * each kind of query: roles, permissions, a user's role assignments and a user's permissions.
 * Roles nest their permissions. Role assignments, role bindings and user permissions each carry an
 * optional expiry time.
 */
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class AbacQueryRpcResponse : RpcResponse
{
    // GET ROLES / GET ROLE
    public IEnumerable<RoleDto>? Roles { get; init; }
    /// <summary>
    /// Single and list forms sit side by side. Nothing here stops both from being set, so a
    /// consumer must read the slot that matches the query it sent.
    /// </summary>
    public RoleDto? Role { get; init; }

    // GET PERMISSIONS / GET PERMISSION
    public IEnumerable<PermissionDto>? Permissions { get; init; }
    public PermissionDto? Permission { get; init; }

    // GET USER ROLES — user's direct role assignments only
    public IEnumerable<UserRoleAssignmentDto>? UserRoles { get; init; }

    // GET USER PERMISSIONS — user's direct permissions only
    public IEnumerable<UserPermissionDto>? DirectPermissions { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class RoleDto
{
    public required Guid Id { get; init; }
    public required string Name { get; init; }
    /// <summary>
    /// Nullable, so a consumer must handle a role that arrives without any permission list.
    /// </summary>
    public IEnumerable<PermissionDto>? Permissions { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class PermissionDto
{
    public required Guid Id { get; init; }
    public required string Action { get; init; }
    public required string Resource { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class UserRoleAssignmentDto
{
    public required Guid BindingId { get; init; }
    public required Guid RoleId { get; init; }
    public required string RoleName { get; init; }
    /// <summary>
    /// Optional. A null value carries no expiry time, so readers must check for null before
    /// comparing dates.
    /// </summary>
    public DateTime? ExpiresAt { get; init; }
}

/// <summary>
/// Unlike RoleDto, a binding is keyed by its own Id, names its role rather than giving a role id,
/// and lists permissions as plain strings.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class RoleBindingDto
{
    public required Guid Id { get; init; }
    public required string RoleName { get; init; }
    public DateTime? ExpiresAt { get; init; }
    public IEnumerable<string>? Permissions { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class UserPermissionDto
{
    public required Guid Id { get; init; }
    public required string PermissionName { get; init; }
    public DateTime? ExpiresAt { get; init; }
}
