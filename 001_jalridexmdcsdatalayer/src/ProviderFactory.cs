/*
 * Hands out data providers that all share one IDatabase, and passes the retry policy only to the
 * file and file identity providers. Every property builds a new provider on each read instead of
 * caching it, so two reads of the same property return two separate objects over the same
 * database. The constructor checks both dependencies for null before any provider can be built.
 */
using System;

namespace jalridex.mdcs.data.layer
{
    public sealed class ProviderFactory : IProviderFactory
    {
        private readonly IDatabase _database;

        private readonly IGenericProviderRetryPolicy _policy;

        public ProviderFactory(IDatabase database, IGenericProviderRetryPolicy policy)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
            _policy = policy ?? throw new ArgumentNullException(nameof(policy));
        }

        public IStorageProvider StorageProvider => new StorageProvider(_database);
        public IScanProvider ScanProvider => new ScanProvider(_database);
        public IMetaDefenderCoreProvider MetaDefenderCoreProvider => new MetaDefenderCoreProvider(_database);
        /// <summary>
        /// FileProvider and FileIdentityProvider are the only providers given _policy; the rest
        /// take the database alone.
        /// </summary>
        public IFileProvider FileProvider => new FileProvider(_database, _policy);
        public ISmtpProvider SmtpProvider => new SmtpProvider(_database);
        public IEmailNotificationsProvider EmailNotificationsProvider => new EmailNotificationsProvider(_database);
        public IUserProvider UserProvider => new UserProvider(_database);
        public IRefreshTokenProvider RefreshTokenProvider => new RefreshTokenProvider(_database);
        public IOnboardingProvider OnboardingProvider => new OnboardingProvider(_database);
        public IRetentionProvider RetentionProvider => new RetentionProvider(_database);
        public ICdrFileMappingsProvider CdrFileMappingsProvider => new CdrFileMappingsProvider(_database);
        public IFileIdentityProvider FileIdentityProvider => new FileIdentityProvider(_database, _policy);
        public ISecurityChecklistProvider SecurityChecklistProvider => new SecurityChecklistProvider(_database);
        public ICorePoolProvider CorePoolProvider => new CorePoolProvider(_database);
        public IResetTokenProvider ResetTokenProvider => new ResetTokenProvider(_database);
        /// <summary>
        /// ApiKeyProvider is internal; this public property exposes it as IApiKeyProvider.
        /// </summary>
        public IApiKeyProvider ApiKeyProvider => new ApiKeyProvider(_database);
        public IScanCacheProvider ScanCacheProvider => new ScanCacheProvider(_database);
        public IObjectIdentityProvider ObjectIdentityProvider => new ObjectIdentityProvider(_database);
        public ISsoConfigProvider SsoConfigProvider => new SsoConfigProvider(_database);
    }
}
