/*
 * Registration response carrying an internal outcome code and the created user. CreateUserDto
 * derives from it and hides Result with its own enum.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public class RegisterUserDto : RestResponse
    {
        internal ResultType Result { get; init; }
        internal User? User { get; init; }

        internal enum ResultType
        {
            Success,

            FailedUserNameUsed,
            FailedEmailUsed,
            FailedPasswordTooCommon,
            FailedCannotCreateUser
        }
    }
}
