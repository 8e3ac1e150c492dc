/*
 * Marker interface that adds no members to IPostActionHandler, so it can be requested as its own
 * type.
 */
namespace jalridex.mdcs.post.actions.service;

internal interface IDeepCdrHandler : IPostActionHandler
{
}
