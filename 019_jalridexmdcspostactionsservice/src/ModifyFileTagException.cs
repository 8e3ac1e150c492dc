/*
 * Sealed exception that carries only a caller-supplied message.
 */
namespace jalridex.mdcs.post.actions.service;

internal sealed class ModifyFileTagException : Exception
{
    public ModifyFileTagException(string message) : base(message)
    {
    }
}
