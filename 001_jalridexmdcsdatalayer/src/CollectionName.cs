/*
 * Maps each kind of stored record to the MongoDB collection name string it is kept in, one
 * constant per collection. Only the string values reach the database, so a constant's name need
 * not match its value, as SmtpCollection and EmailNotificationsCollection show.
 */
namespace jalridex.mdcs.data.layer
{
    /// <summary>
    /// Internal, so only code in this assembly can reference these names; changing a value points
    /// that code at a different collection.
    /// </summary>
    internal static class CollectionName
    {
        public const string StorageCollection = "storages";
        public const string MdCoreCollection = "mdcores";
        public const string ScanCollection = "scans";
        public const string FileCollection = "files";
        public const string CdrFileMappingsCollection = "cdr_file_mappings";
        public const string SmtpCollection = "smtp";
        public const string EmailNotificationsCollection = "email_config";
        public const string UserCollection = "users";
        public const string TokenCollection = "tokens";
        public const string OnboardingCollection = "onboarding";
        public const string RetentionCollection = "retention";
        public const string FileIdentitiesCollection = "file_identities";
        public const string SecurityChecklistCollection = "security_checklist";
        public const string CorePoolCollection = "core_pools";
        public const string ResetTokensCollection = "reset_tokens";
        public const string ApiKeyCollection = "api_keys";
        public const string ScanCacheCollection = "scan_caches";
        public const string SettingsCollection = "settings";
    };
}
