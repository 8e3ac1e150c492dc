/*
 * Carries the SSO configuration on success and hides the base Result with Success and NotFound
 * codes.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdss.singlesignon;

[DataContract]
public sealed class GetSsoConfigQueryResponse : Response
{
    [DataMember]
    public SsoConfig SsoConfig { get; set; }

    public new enum ResultType
    {
        Success = 0,
        NotFound = 1
    }

    [DataMember]
    public new GetSsoConfigQueryResponse.ResultType Result { get; init; }
}
