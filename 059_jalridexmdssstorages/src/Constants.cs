/*
 * Holds one public integer constant, five, for other code to reference.
 */
namespace jalridex.mdss.storages;

public static class Constants
{
    public const int TestConnectionMaxKeys = 5;
}
