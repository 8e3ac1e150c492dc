/*
 * Carries the enumerate result: status fields from HandlerResponse, the raw JSON items from the
 * RPC reply, and protocol and vendor as integers, which the handler sets only on success.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace jalridex.mdss.storages.service;

/// <summary>
/// The response of a EnumerateAccountStorageUnitsCommand
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class EnumerateAccountAvailableStorageUnitsCommandResponse : HandlerResponse
{
    public IEnumerable<JsonElement>? ContentCollection { get; set; }
    public int? ProtocolType { get; set; }
    public int? VendorType { get; set; }
}
