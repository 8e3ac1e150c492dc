/*
 * Request message for a user query over the event bus: a required query type, plus an optional
 * role filter, start index, count, search term and ordering choices.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class GetUsersRpcEvent : EventBusInternalMessage
{
    public required UsersQueryType Type { get; set; }

    
    public UserRole? FilterRole { get; set; }

    public int? StartIndex { get; set; }

    public int? Count { get; set; }
    
    public string SearchTerm { get; set; }
    
    public OrderType OrderType { get; set; }
    
    public OrderBy OrderBy { get; set; }
}
