/*
 * Criteria for selecting one workflow: an optional workflow id plus two flags that ask for the
 * default workflow or the first one.
 */
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.discovery.service;

[ExcludeFromCodeCoverage(Justification =
    "We do not have unit tests for Events")]
[Serializable]
public sealed class SingleWorkflowFilter
{
    public string? WorkflowId { get; set; }
    public bool ShouldGetDefault { get; set; }
    public bool ShouldGetFirst { get; set; }
}
