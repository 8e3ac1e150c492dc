/*
 * Outcome of an add-storage request; on success it also holds the new storage as JSON text and
 * whether it was the first storage.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class AddStorageCommandResponse : HandlerResponse
{
    public new string? Storage { get; set; }
    public bool? IsFirstStorage { get; set; }
}
