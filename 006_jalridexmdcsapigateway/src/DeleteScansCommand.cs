/*
 * Request naming the scans to delete within one storage, and the response that adds the deleted
 * scans to its result code.
 */
using System.Runtime.Serialization;
using MediatR;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public sealed class DeleteScansCommandRequest : IRequest<DeleteScansCommandResponse>
{
    [DataMember]
    public IEnumerable<string> ScanIds { get; set; }
    [DataMember]
    public string StorageId { get; set; }
}

[DataContract]
public sealed partial class DeleteScansCommandResponse : RestResponseWithOutput<DeleteScansCommandResponse.ResultType>
{
    [DataMember]
    public IEnumerable<jalridex.mdcs.models.Scan> DeletedScans { get; set; }
}
