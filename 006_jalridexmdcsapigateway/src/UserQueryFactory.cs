/*
 * Hands out a new get-user query per call, each sharing the single user provider injected at
 * construction, which must not be null.
 */
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class UserQueryFactory : IUserQueryFactory
    {
        private readonly IUserProvider _userProvider;

        public UserQueryFactory(IUserProvider userProvider) =>
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));

        public IGetUserQuery CreateGetUserQuery() => new GetUserQuery(_userProvider);
    }
}
