/*
 * Two subscription actions: Create, value 0, and Delete, value 1.
 */
namespace jalridex.mdcs.job.dispatcher;

public enum GraphSubscriptionActionType
{
    Create,
    Delete
}
