/*
 * Where a secret is stored; it has a single member.
 */
namespace jalridex.mdss.core.infrastructure;

public enum SecretLocation
{
    SecretManager, 
}
