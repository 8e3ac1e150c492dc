/*
 * Builds the settings audit entry for a Single Sign-On configuration change made by a user. The
 * result sets both the audit level, Info for Success and Error otherwise, and the template. On
 * success, the config's enabled flag decides whether type, provider and authority are logged.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class SsoConfigurationLog : LogMessageDto
{
    public static SsoConfigurationLog CreateLog(SsoConfigDto ssoConfig, UserDto user,
        SsoConfigurationLogResult result)
    {
        return new SsoConfigurationLog
        {
            UserId = user.Id, UserName = user.UserName,
            LogAuditLogLevel = result is SsoConfigurationLogResult.Success ? AuditLogLevel.Info : AuditLogLevel.Error,
            Category = CategoryType.Settings, LogType = LogType.SsoConfiguration, TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(ssoConfig, user, result)
        };
    }
    
    /// <summary>
    /// Outcome of the change, which drives both level and wording; a new member would get Error
    /// level and throw in GetTemplateAndDetails.
    /// </summary>
    public enum SsoConfigurationLogResult
    {
        Success,
        Error
    }

    private static LogTemplate GetTemplateAndDetails(SsoConfigDto ssoConfig, UserDto user, SsoConfigurationLogResult result)
    {
        return result switch
        {
            SsoConfigurationLogResult.Success => new()
            {
                Template = ssoConfig.IsEnabled
                    ? "{User} changed Single Sign-On configuration to type {SsoType}, provider {SsoProvider}, authority {Authority}."
                    : "{User} disabled Single Sign-On configuration.",
                Tokens = ssoConfig.IsEnabled
                    ? [user.GetNiceName(), ssoConfig.SsoType.ToString(), ssoConfig.SsoProvider.ToString(), ssoConfig.Authority ?? "N/A"]
                    : [user.GetNiceName()]
            },
            SsoConfigurationLogResult.Error => new()
            {
                Template = "{User} tried to changed the Single Sign-On configuration, but failed.",
                Tokens = [user.GetNiceName()]
            },
            _ => throw new ArgumentOutOfRangeException(nameof(result))
        };
    }
}
