/*
 * Input for the workflow rules query: scan instance base URL and optional API key.
 */
using MediatR;

namespace jalridex.mdcs.scanning
{
  public sealed class GetWorkflowRulesMdCoreRequest : IRequest<GetWorkflowRulesMdCoreResponse>
  {
    public required string Url { get; init; }
    public string? ApiKey { get; init; }
  }
}
