namespace jalridex.mdcs.post.actions.service;

/// <remarks>
/// This is not an error that could occur inside the post actions service process.
/// This type is used to dispatch the exception to other components that do not reside in process
/// and throw it. For example, event bus handlers.
/// </remarks>
public sealed class PostActionException : Exception
{
    /// <summary>
    /// Constructors are internal, so other components can receive this error but never create it.
    /// </summary>
    internal PostActionException(string message, Exception inner)
        : base(message, inner)
    {
    }

    internal PostActionException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Init-only: fixed at creation; default false leaves retrying allowed.
    /// </summary>
    internal bool ShouldNotRetry { get; init; }
}
