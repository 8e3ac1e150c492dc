/*
 * Password validation response whose only failure outcome, held internally, is too many validation
 * attempts.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class ValidatePasswordDto : RestResponse
    {
        internal ResultType Result { get; init; }

        internal enum ResultType
        {
            Success,

            FailedTooManyValidationAttempts
        }
    }
}
