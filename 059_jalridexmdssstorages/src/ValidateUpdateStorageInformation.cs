/*
 * MediatR request returning T for validating an update, with the vendor and protocol plus an
 * optional source, group, name and workflow id.
 */
using MediatR;

namespace jalridex.mdss.storages;

public class ValidateUpdateStorageInformation<T> : IRequest<T>
{
    public VendorType VendorType { get; init; }
    public ProtocolType ProtocolType { get; init; }
    public string? Source { get; init; }
    public string? GroupId { get; init; }
    public string? Name { get; init; }
    public string? WorkflowId { get; init; }
}
