/*
 * Exception carrying only a message for allowed-object move failures.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;

public sealed class AllowedObjectMoveHandlerException(string message) : Exception(message)
{
}
