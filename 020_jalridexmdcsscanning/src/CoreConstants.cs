/*
 * Collects the endpoint paths and header names used for requests to a MetaDefender Core server.
 */
namespace jalridex.mdcs.scanning
{
    internal static class CoreConstants
    {
        public const string ApiVersionEndpoint = "apiversion";
        public const string FileApiEndpoint = "file";
        public const string ApiKeyHeader = "apikey";
        public const string UserAgentHeader = "user_agent";
        public const string RuleHeader = "rule";
        public const string FileNameHeader = "filename";
        /// <summary>
        /// Cloud and on-premises servers report engine status at different paths, so the caller
        /// must say which kind of server it is calling.
        /// </summary>
        public static string GetEngineStatusEndpoint(bool isMdCloud)
        {
            return isMdCloud ? "status/engines" : "stat/packages";
        }
    }
}
