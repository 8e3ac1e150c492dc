/*
 * Data contract with four string members describing an owner: user id, full name, user name and
 * email address.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
internal sealed class ObjectOwner
{
    [DataMember] 
    public string UserId { get; set; }

    [DataMember]
    public string FullName { get; set; }

    [DataMember]
    public string UserName { get; set; }

    [DataMember]
    public string EmailAddress { get; set; }
}
