/*
 * Carries only the base HandlerResponse fields; the handler always sets Result to Success.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class TestStorageFinishedCommandResponse : HandlerResponse
{
    public TestStorageFinishedCommandResponse() { }
}
