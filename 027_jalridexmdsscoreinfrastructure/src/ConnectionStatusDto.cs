/*
 * Connection state of a component; the zero default is Disconnected.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ConnectionStatusDto
{
    Disconnected, Connected
}
