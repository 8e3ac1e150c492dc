/*
 * Names the environment variable, "BUILD_VERSION", that holds the build version.
 */
namespace jalridex.mdcs.api.gateway
{
    internal static class EnvironmentVariable
    {
        public const string BuildVersion = "BUILD_VERSION";
    }
}
