/*
 * Groups the move/delete remediation settings. There is one remediation config each for allowed,
 * sanitized and blocked files, plus the blocking strategy and two switches that make files with
 * sensitive data or vulnerabilities count as blocked. The constructor creates every sub-config;
 * BlockingStrategy is left at its type's default.
 */
namespace jalridex.mdcs.models
{
    public sealed class MoveDeleteRemediationConfig
    {
        public MoveDeleteRemediationConfig()
        {
            AllowedFileRemediationConfig = new AllowedFileRemediationConfig();
            SanitizedFileRemediationConfig = new SanitizedFileRemediationConfig();
            BlockedFileRemediationConfig = new BlockedFileRemediationConfig();
            ConfigurableBlockingStrategy = new ConfigurableBlockingStrategy();
        }

        public BlockedFileRemediationConfig BlockedFileRemediationConfig { get; set; }
        public SanitizedFileRemediationConfig SanitizedFileRemediationConfig { get; set; }
        public AllowedFileRemediationConfig AllowedFileRemediationConfig { get; set; }

        /// <summary>
        /// Init-only, so the strategy object can only be set when the config is created. Its two
        /// flags stay settable afterwards.
        /// </summary>
        public ConfigurableBlockingStrategy ConfigurableBlockingStrategy { get; init; }

        public FileBlockingStrategy BlockingStrategy { get; set; }
    }

    public sealed class ConfigurableBlockingStrategy
    {
        public bool ShouldTreatFilesWithSensitiveDataAsBlocked { get; set; }
        public bool ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; set; }
    }
}
