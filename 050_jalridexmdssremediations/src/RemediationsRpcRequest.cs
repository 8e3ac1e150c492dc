/*
 * Request payloads for looking up a storage or an account by id, and for fetching one workflow
 * through a filter. The filter's id and two flags are carried as they are, with no precedence
 * enforced here.
 */
using System;
using System.Text.Json;
using jalridex.mdss.eventbus.common;


namespace jalridex.mdss.remediations;

[Serializable]
public sealed class GetStorageByIdRequest
{
    public string StorageId { get; set; }
}

[Serializable]
public sealed class GetAccountByIdRequest
{
    public string AccountId { get; set; }
}

[Serializable]
public sealed class GetSingleWorkflowRpcEvent : EventBusInternalMessage
{
    public required SingleWorkflowFilter SingleWorkflowFilter { get; set; }
}

[Serializable]
public sealed class SingleWorkflowFilter
{
    public string WorkflowId { get; set; }
    public bool ShouldGetDefault { get; set; }
    public bool ShouldGetFirst { get; set; }
}
