namespace jalridex.mdcs.api.gateway
{
    public interface ISsoConfigurationAuditor
    {
        /// <summary>
        /// Takes the response of a finished single sign-on configuration update.
        /// </summary>
        Task LogSsoConfiguration(SsoConfigDto ssoConfigDto, CancellationToken cancellationToken = default);
    }
}
