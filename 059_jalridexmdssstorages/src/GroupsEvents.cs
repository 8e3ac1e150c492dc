/*
 * Maps group event names to direct bindings on the groups exchange, built once at type load and
 * read by key through GetOptions.
 */
using jalridex.mdss.eventbus.common;
using System.Collections.Generic;

namespace jalridex.mdss.storages;

public static class GroupsEvents
{
    private const string GroupsExchange = "groups";
    public const string AddGroupEvent = "AddGroupEvent";
    public const string UpdateGroupEvent = "UpdateGroupEvent";
    public const string DeleteGroupEvent = "DeleteGroupEvent";
    public const string ImportGroupEvent = "ImportGroupEvent";
    public const string GroupDbQueryEvent = "GroupDbQueryEvent";

    /// <summary>
    /// For each event, the queue is named x_queue and the routing key x, for example
    /// add_group_queue and add_group, all on GroupsExchange.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        [AddGroupEvent] = GetDirectEventBusOptions("add_group_queue", GroupsExchange, "add_group"),
        [UpdateGroupEvent] = GetDirectEventBusOptions("update_group_queue", GroupsExchange, "update_group"),
        [DeleteGroupEvent] = GetDirectEventBusOptions("delete_group_queue", GroupsExchange, "delete_group"),
        [ImportGroupEvent] = GetDirectEventBusOptions("import_group_queue", GroupsExchange, "import_group"),
        [GroupDbQueryEvent] = GetDirectEventBusOptions("group_db_query_queue", GroupsExchange, "group_db_query"),
    };

    /// <summary>
    /// Throws KeyNotFoundException for any name not in Options, such as an account event constant.
    /// </summary>
    public static EventBusOptions GetOptions(string key)
    {
        return Options[key];
    }
    
    /// <summary>
    /// Each call makes a fresh default QueueOptions and passes null as the last argument.
    /// </summary>
    private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
    {
        return new EventBusOptions(queueName, exchange, "direct", routingKey, new QueueOptions(), null);
    }
}
