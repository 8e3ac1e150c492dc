/*
 * Exception placed on failed workflow-rules responses, carrying only a message.
 */
using System;

namespace jalridex.mdcs.scanning
{
  public sealed class FailedToGetWorkflowRulesException : Exception
  {
    public FailedToGetWorkflowRulesException(string message) : base(message)
    {
    }
  }
}
