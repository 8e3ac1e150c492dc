/*
 * TLS handling for a socket connection, from none to opportunistic STARTTLS.
 */
namespace jalridex.mdss.core.infrastructure;

public enum SecureSocketOption
{
    None,
    Auto,
    SslOnConnect,
    StartTls,
    StartTlsWhenAvailable,
}
