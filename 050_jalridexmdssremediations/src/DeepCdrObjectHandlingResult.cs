/*
 * Pairs a remediation result with an optional exception; both can be set only at initialization.
 */
using System;

namespace jalridex.mdss.remediations;

public class DeepCdrObjectHandlingResult
{
    public RemediationResult RemediationResult { get; init; }

    public Exception Exception { get; init; }
}
