/*
 * Activation request in which StorageId and IsEnabled are both DataMember properties, so data
 * contract serialization reads and writes them.
 */
using System.Runtime.Serialization;

using MediatR;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class UpdateSecurityChecklistActivationCommandRequest: IRequest<UpdateSecurityChecklistActivationCommandResponse>
{
    [DataMember]
    public string StorageId { get; set; }
    
    [DataMember]
    public bool IsEnabled { get; set; }
}
