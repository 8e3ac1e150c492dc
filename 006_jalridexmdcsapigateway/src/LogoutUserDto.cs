/*
 * Carries a logout outcome and the affected user, both internal, with UserNotFound as the only
 * failure case.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public sealed class LogoutUserDto : RestResponse
    {
        internal ResultType Result { get; init; }
        internal User? User { get; init; }

        internal enum ResultType
        {
            Success,

            UserNotFound
        }
    }
}
