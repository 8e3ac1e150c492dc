/*
 * Defines the RPC response shapes for account operations, each deriving from RpcResponse and
 * marked Serializable. Query responses carry raw JsonElement payloads, as a list or a single
 * element, and the receiver deserializes them. Add returns the created AccountDto and update
 * returns only the account id. The delete, import and autodiscovery responses add no fields to the
 * base.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class AccountDbQueryRpcResponse : RpcResponse
{
    /// <summary>
    /// Both payload properties are nullable, and which one is filled depends on the query that
    /// produced the response.
    /// </summary>
    public IEnumerable<JsonElement>? ListContent { get; set; }

    public JsonElement? Content { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class AddAccountRpcResponse : RpcResponse
{
    public AccountDto? Account { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class DeleteAccountRpcResponse : RpcResponse
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class EnumerateAccountAvailableStorageUnitsRequestRpcResponse : RpcResponse
{
    public IEnumerable<JsonElement>? ContentCollection { get; set; }
    /// <summary>
    /// Protocol and vendor arrive as nullable ints, not enums, so the receiver casts them.
    /// </summary>
    public int? ProtocolType { get; set; }
    public int? VendorType { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class ImportAccountRpcResponse : RpcResponse
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class ProcessAutodiscoveryItemsRequestRpcResponse : RpcResponse
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class UpdateAccountRpcResponse : RpcResponse
{
    /// <summary>
    /// Unlike the add response, update hands back only the id and not the full account.
    /// </summary>
    public string? AccountId { get; set; }
}
