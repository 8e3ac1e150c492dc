/*
 * Serializable wrapper for one 64-bit count, which is zero until set.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.remediations;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class CountResult
{
    public long Count { get; set; }
}
