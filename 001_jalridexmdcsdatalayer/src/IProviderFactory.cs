/*
 * Gathers the data-layer providers behind one object, each exposed as a get-only property typed by
 * its interface, letting a consumer reach any of them from one dependency. The properties have no
 * setters, so callers cannot swap a provider through this interface.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public interface IProviderFactory
    {
        IStorageProvider StorageProvider { get; }
        IScanProvider ScanProvider { get; }
        IMetaDefenderCoreProvider MetaDefenderCoreProvider { get; }
        IFileProvider FileProvider { get; }
        ISmtpProvider SmtpProvider { get; }

        IEmailNotificationsProvider EmailNotificationsProvider { get; }
        IUserProvider UserProvider { get; }
        IRefreshTokenProvider RefreshTokenProvider { get; }
        IOnboardingProvider OnboardingProvider { get; }
        IRetentionProvider RetentionProvider { get; }
        ICdrFileMappingsProvider CdrFileMappingsProvider { get; }
        IFileIdentityProvider FileIdentityProvider { get; }
        ISecurityChecklistProvider SecurityChecklistProvider { get; }
        ICorePoolProvider CorePoolProvider { get; }
        IResetTokenProvider ResetTokenProvider { get; }
        IApiKeyProvider ApiKeyProvider { get; }
        IScanCacheProvider ScanCacheProvider { get; }
        IObjectIdentityProvider ObjectIdentityProvider { get; }
        ISsoConfigProvider SsoConfigProvider { get; }
    }
}
