/*
 * One object tag as a key/value pair, with init-only properties.
 */
namespace jalridex.mdcs.post.actions.service;

internal sealed class TagData
{
    public string Key { get; init; }
    
    public string Value { get; init; }
}
