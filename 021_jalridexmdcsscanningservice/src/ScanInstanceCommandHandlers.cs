/*
 * Declares the command requests for updating a scan instance by ID and for importing one; both
 * carry their payload as required init-only properties and derive from LogRequest.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
internal sealed class UpdateScanInstanceCommandRequest : LogRequest, IRequest<UpdateScanInstanceCommandResponse>
{
	internal required string Id { get; init; }
	internal required UpdateScanInstanceDto ScanInstance { get; init; }
}

internal sealed class ImportScanInstanceCommandRequest : LogRequest, IRequest<ImportScanInstanceCommandResponse>
{
	internal required ImportScanInstanceDto ScanInstance { get; init; }
}
