/*
 * Result of the technologies query: HandlerResponse status fields plus one status per technology.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning
{
  [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
  [Serializable]
  public class GetMdCoreInstanceTechnologiesCommandResponse : HandlerResponse
  {
    /// <summary>
    /// Every response the handler returns sets this, with all four statuses Unknown on its failure
    /// paths.
    /// </summary>
    public WorkflowSupportedTechnologiesDto Technologies { get; init; }
  }
}
