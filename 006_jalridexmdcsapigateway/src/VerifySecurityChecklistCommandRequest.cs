/*
 * Verification request exposing only StorageId as a data member for serialization.
 */
using System.Runtime.Serialization;

using MediatR;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class VerifySecurityChecklistCommandRequest: IRequest<VerifySecurityChecklistCommandResponse>
{
    [DataMember]
    public string StorageId { get; set; }
}
