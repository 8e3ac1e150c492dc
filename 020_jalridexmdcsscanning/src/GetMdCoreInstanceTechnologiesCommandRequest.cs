/*
 * Input for the technologies query: rule name, scan instance URL and optional key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdcs.scanning
{
  [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
  [Serializable]
  public class GetMdCoreInstanceTechnologiesCommandRequest : IRequest<GetMdCoreInstanceTechnologiesCommandResponse>
  {
    public required string WorkflowRule { get; init; }
    public required string ScanInstanceUrl { get; init; }
    /// <summary>
    /// When null or empty, the handler makes no calls and reports every technology as Unknown.
    /// </summary>
    public string? ScanInstanceApiKey { get; init; }
  }
}
