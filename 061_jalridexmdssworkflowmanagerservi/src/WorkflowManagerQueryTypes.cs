/*
 * Enums that pick which query or action a workflow-manager request runs. DbQueryType,
 * DiscoveryMode and GetScheduledScanQueryToCall pin explicit numbers, while the other three take
 * implicit values from zero in declaration order.
 */
namespace jalridex.mdss.workflowmanager.service;

public enum DbQueryType
{
    GetById = 0,
    EnumerateAll = 1,
    CountAll = 2,
    EnumerateWithFilters = 3,
    GetByClientId = 4,
    GetByName = 5,
}

public enum DiscoveryMode
{
    Storage = 0,
    Directory = 1,
    Object = 2,
    Database = 3,
    Resume = 4,
}

public enum GetScanQueryToCall
{
    GetById,
    GetByEventFilter,
}

public enum GetScheduledScanQueryToCall
{
    GetById = 0,
    GetByEventFilter = 1,
}

public enum GetRemediationQueryType
{
    ById,
    ByWorkflowId,
}

public enum GraphSubscriptionActionType
{
    Create,
    Delete,
}
