/*
 * Reuses the registration response but hides the inherited Result and ResultType with new internal
 * members, adding a failure for a role that cannot be parsed.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class CreateUserDto : RegisterUserDto
    {
        internal new ResultType Result { get; init; }

        internal new enum ResultType
        {
            Success,

            FailedUserNameUsed,
            FailedEmailUsed,
            FailedPasswordTooCommon,
            FailedCannotParseRole,
            FailedCannotCreateUser,
        }
    }
}
