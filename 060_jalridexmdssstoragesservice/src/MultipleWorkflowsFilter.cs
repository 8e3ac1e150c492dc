/*
 * Filter for a multiple-workflow lookup, holding only an optional scan pool id.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
internal sealed class MultipleWorkflowsFilter
{
    public string? ScanPoolId { get; set; }
}
