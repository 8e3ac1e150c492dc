/*
 * Message-only exception whose constructor is internal, so only this assembly can create it.
 */
namespace jalridex.mdcs.post.actions.service;

internal sealed class RetrieveFileTagException : Exception
{
    internal RetrieveFileTagException(string message) : base(message)
    {
    }
}
