/*
 * Carries a storage id and the scan ids to delete to the handler returning
 * DeleteScansCommandResponse.
 */
using System.Collections.Generic;
using MediatR;

namespace jalridex.mdcs.api.gateway;

public sealed class DeleteScansCommandRequest : IRequest<DeleteScansCommandResponse>
{
    internal string StorageId { get; init; }
    internal IEnumerable<string> ScanIds { get; init; }
}
