/*
 * Imports a batch of user entries one at a time, in input order, and reports which ids ended up
 * valid. Entries with a non-blank SsoUserId are added directly. All others are matched by email
 * against existing users, then confirmed, given the imported id, or skipped; with no match they
 * are added along with their password hash fields. Each newly added user is offered an ABAC role
 * binding mapped from its role. Logged failures do not fail the batch, so Handle returns Success
 * unless an exception escapes.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.identity.service;

internal sealed class ImportUsersPipeline : IImportUsersPipeline
{
    private readonly IUserRepository _userRepository;
    private readonly IAbacRepository _abacRepository;

    public ImportUsersPipeline(IUserRepository userRepository, IAbacRepository abacRepository)
    {
        _userRepository = userRepository;
        _abacRepository = abacRepository;
    }

    public async Task<ImportUsersPipelineResponse> Handle(ImportUsersPipelineRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The input is enumerated once into a list before the loop starts.
        var users = request.Users.ToList();
        // A HashSet, so an id reported by more than one entry is recorded only once.
        var validUserIds = new HashSet<string>();
        string? newLocalUserId = null;

        foreach (var user in users)
        {
            if (!string.IsNullOrWhiteSpace(user.SsoUserId))
            {
                await HandleSsoUser(user, validUserIds, cancellationToken);
            }
            else
            {
                var localUserId = await HandleLocalUserAsync(user, validUserIds, cancellationToken);
                // Keeps only the first non-null id, which comes only from an existing local user
                // whose id was replaced. Example: if entries are replaced to ids u2 and then u5,
                // NewLocalUserId stays u2.
                newLocalUserId ??= localUserId;
            }
        }

        return new ImportUsersPipelineResponse
        {
            Result = HandlerResponse.ResultType.Success,
            NewLocalUserId = newLocalUserId,
            ValidImportedUserIds = validUserIds
        };
    }

    /// <summary>
    /// SSO entries carry no password fields. A failed Add is logged as a warning and the id stays
    /// out of the valid set.
    /// </summary>
    private async Task HandleSsoUser(UserImportEntry user, HashSet<string> validUserIds, CancellationToken cancellationToken)
    {
        var newUser = new User
        {
            Id = user.Id,
            UserName = user.UserName,
            FullName = user.FullName,
            Email = user.Email,
            Role = user.Role,
            SsoUserId = user.SsoUserId,
            TenantId = user.TenantId
        };

        var added = await _userRepository.Add(newUser, cancellationToken);
        if (added)
        {
            validUserIds.Add(user.Id);
            var abacRoleName = AbacRoleMapper.MapUserRoleToAbacRole(user.Role);
            await AssignRoleBindingAsync(user.Id, abacRoleName, cancellationToken);
        }
        else
        {
            Log.Warning("Failed to import SSO user {Email}.", user.Email);
        }
    }

    private async Task<string?> HandleLocalUserAsync(UserImportEntry user, HashSet<string> validUserIds, CancellationToken cancellationToken)
    {
        // Matching is by email only; user name and role are compared afterwards by IsSameUser.
        var existingUser = await _userRepository.GetLocalByEmail(user.Email, cancellationToken);

        if (existingUser != null)
        {
            return await HandleExistingLocalUser(existingUser, user, validUserIds, cancellationToken);
        }

        await AddNewLocalUser(user, validUserIds, cancellationToken);
        return null;
    }

    private async Task<string?> HandleExistingLocalUser(User existing, UserImportEntry user, HashSet<string> validUserIds,
        CancellationToken cancellationToken)
    {
        // A same-email user with a different user name or role is skipped, and the imported id is
        // not added to the valid set.
        if (!IsSameUser(existing, user))
        {
            Log.Warning("Local user with email {Email} already exists but does not match the config entry; skipping.", user.Email);
            return null;
        }

        // The ids already match, so the entry counts as valid with nothing to change. Null is
        // returned because no id was replaced.
        if (existing.Id == user.Id)
        {
            validUserIds.Add(user.Id);
            return null;
        }

        // The stored user keeps its data and takes the imported id. No role binding is created on
        // this path.
        var replaced = await _userRepository.ReplaceId(existing.Id, user.Id, cancellationToken);
        if (!replaced)
        {
            Log.Warning("Could not replace ID for local user {Email}; the user will keep their existing ID.", user.Email);
            return null;
        }

        validUserIds.Add(user.Id);
        // Returned so Handle can report it as NewLocalUserId.
        return user.Id;
    }

    private async Task AddNewLocalUser(UserImportEntry user, HashSet<string> validUserIds, CancellationToken cancellationToken)
    {
        var newUser = new User
        {
            Id = user.Id,
            UserName = user.UserName,
            FullName = user.FullName,
            Email = user.Email,
            Role = user.Role,
            TenantId = user.TenantId,
            PasswordHash = user.PasswordHash,
            PasswordSalt = user.PasswordSalt,
            PasswordHashAlgorithm = user.PasswordHashAlgorithm
        };

        var added = await _userRepository.Add(newUser, cancellationToken);
        // A failed Add skips both the valid set and the role binding.
        if (!added)
        {
            Log.Warning("Failed to import local user {Email}.", user.Email);
            return;
        }

        validUserIds.Add(user.Id);
        var abacRoleName = AbacRoleMapper.MapUserRoleToAbacRole(user.Role);
        await AssignRoleBindingAsync(user.Id, abacRoleName, cancellationToken);
    }

    /// <summary>
    /// Returns without a binding when the role maps to no ABAC role name or that role is not found.
    /// Any exception except cancellation is logged and swallowed, so a binding failure never undoes
    /// the user that was already added.
    /// </summary>
    private async Task AssignRoleBindingAsync(string userId, string? abacRoleName, CancellationToken cancellationToken)
    {
        try
        {
            if (abacRoleName == null)
            {
                return;
            }

            var role = await _abacRepository.GetRoleByName(abacRoleName, cancellationToken);
            if (role != null)
            {
                // Each binding gets a fresh Guid, a UTC creation time and a null ExpiresAt.
                var binding = new RoleBinding
                {
                    Id = Guid.NewGuid(),
                    UserId = userId,
                    RoleId = role.Id,
                    ExpiresAt = null,
                    CreatedAt = DateTime.UtcNow
                };
                await _abacRepository.AddRoleBinding(binding, cancellationToken);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error(ex, "Failed to assign ABAC role binding for imported user {UserId}.", userId);
        }
    }

    /// <summary>
    /// User names are compared ignoring case, so Alice and alice match, and the roles must be
    /// equal. Email is not compared here because the caller already found the user by email.
    /// </summary>
    private static bool IsSameUser(User existing, UserImportEntry imported)
    {
        return string.Equals(existing.UserName, imported.UserName, StringComparison.OrdinalIgnoreCase) &&
               existing.Role == imported.Role;
    }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class ImportUsersPipelineRequest : IRequest<ImportUsersPipelineResponse>
{
    public required IEnumerable<UserImportEntry> Users { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class ImportUsersPipelineResponse : HandlerResponse
{
    public string? NewLocalUserId { get; init; }
    public IReadOnlySet<string>? ValidImportedUserIds { get; init; }
}
