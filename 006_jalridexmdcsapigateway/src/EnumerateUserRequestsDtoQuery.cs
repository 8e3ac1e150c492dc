/*
 * Returns every user the user provider reports for UserRole.None. Each is projected to a UserDto
 * carrying id, role, email, user name and full name, and a total count is added.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class EnumerateUserRequestsDtoQuery : IEnumerateUserRequestsDtoQuery
{
    private readonly IUserProvider _userProvider;

    public EnumerateUserRequestsDtoQuery(IUserProvider userProvider)
    {
        _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
    }

    public async Task<EnumerateUsersDto> Execute(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var users = await _userProvider.GetAllWithRole(UserRole.None, cancellationToken).ConfigureAwait(false);
        // Entries is a lazy projection that runs when consumed, while TotalCount enumerates users
        // right away. If users is a deferred sequence, it is walked more than once.
        return new EnumerateUsersDto
        {
            Entries = users.Select(static e => new UserDto
            {
                Id = e.Id,
                Role = e.Role,
                Email = e.Email,
                UserName = e.UserName,
                FullName = e.FullName
            }),
            TotalCount = users.Count()
        };
    }
}
