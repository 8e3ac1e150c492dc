/*
 * Returns one page of active users that match a search term, together with the total number of
 * matches, mapped to DTOs carrying id, user name, full name, email and role. The paging and search
 * values are fixed when the object is built and passed unchanged to the user provider.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class EnumerateActiveUsersDtoQuery : IEnumerateActiveUsersDtoQuery
    {
        private readonly IUserProvider _userProvider;
        private readonly int _startIndex;
        private readonly int _count;
        private readonly string _searchTerm;

        public EnumerateActiveUsersDtoQuery(IUserProvider userProvider, int startIndex, int count, string searchTerm)
        {
            _userProvider = userProvider ?? throw new ArgumentNullException("userProvider");
            _startIndex = startIndex;
            _count = count;
            _searchTerm = searchTerm;
        }

        public async Task<EnumerateUsersDto> Execute(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var users = await _userProvider.GetAllActivePagedBySearchTerm(_startIndex, _count, _searchTerm, cancellationToken)
                .ConfigureAwait(false);

            // The total uses the same search term but no paging, so it covers all pages and lets
            // callers work out the page count; it is a separate query from the page fetch.
            var totalCount = await _userProvider.CountActiveUsers(_searchTerm, cancellationToken).ConfigureAwait(false);

            return new EnumerateUsersDto
            {
                Entries = users.Select(e => new UserDto
                {
                    Id = e.Id,
                    UserName = e.UserName,
                    FullName = e.FullName,
                    Email = e.Email,
                    Role = e.Role
                }),
                TotalCount = totalCount
            };
        }
    }
}
