/*
 * Base exception for SSO failures; unless it is the properties subclass, it is reported as a
 * general error.
 */
namespace jalridex.mdss.singlesignon;

internal class SsoException : Exception
{
    internal SsoException(string message) : base(message)
    {
    }
}
