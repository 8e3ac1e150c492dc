/*
 * Result of the workflow rules query; WorkflowRules is set only on success.
 */
using System.Collections.Generic;
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning
{
  public sealed class GetWorkflowRulesMdCoreResponse : HandlerResponse
  {
    public IEnumerable<CoreWorkflowRule>? WorkflowRules { get; init; }
  }
}
