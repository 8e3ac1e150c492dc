/*
 * Returns the saved configuration; its Result uses the base Response codes.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdss.singlesignon;

[DataContract]
public sealed class UpdateSsoConfigCommandResponse : Response
{
    [DataMember]
    public SsoConfig SsoConfig { get; set; }
}
