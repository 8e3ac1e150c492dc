/*
 * Authentication outcome: the user and security token on success, and its own Result codes hiding
 * the base ones, with 99 for unexpected failures.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdss.singlesignon;

[DataContract]
public sealed class AuthenticateCommandResponse : Response
{
    [DataMember]
    public User User { get; set; }

    [DataMember]
    public string SecurityToken { get; set; }

    public new enum ResultType
    {
        Success = 0,
        InvalidSsoProperties = 1,
        AnErrorHasOccurred = 99
    }

    [DataMember]
    public new AuthenticateCommandResponse.ResultType Result { get; init; }
}
