/*
 * An exception that carries only a message, passed straight to Exception.
 */
namespace jalridex.mdss.core.infrastructure;

public class JalridexException(string message) : Exception(message);
