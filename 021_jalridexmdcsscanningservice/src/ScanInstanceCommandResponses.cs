/*
 * Declares the empty response types for the update and import commands; all outcome data comes
 * from HandlerResponse.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class UpdateScanInstanceCommandResponse : HandlerResponse;

internal sealed class ImportScanInstanceCommandResponse : HandlerResponse;
