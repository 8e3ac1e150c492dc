/*
 * MediatR request returning T, carrying the vendor, protocol and optional source to validate.
 */
using MediatR;

namespace jalridex.mdss.storages;

public class ValidateAddStorageInformation<T> : IRequest<T>
{
    public VendorType VendorType { get; init; }
    public ProtocolType ProtocolType { get; init; }
    public string? Source { get; init; }
}
