/*
 * Holds one required Secret string, which must be set at creation.
 */
namespace jalridex.mdss.core.infrastructure;

public sealed class AppSettings
{
    public required string Secret { get; set; }
}
