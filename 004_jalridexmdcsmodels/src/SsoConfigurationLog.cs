/*
 * Records a user's attempt to change the single sign-on configuration as a Settings audit entry.
 * The result value sets both the level (Success gives Info, Error gives Error) and the wording.
 */
using MongoDB.Bson.Serialization.Attributes;
using jalridex.mdcs.common;
using static jalridex.mdcs.models.SsoConfigurationLog;

namespace jalridex.mdcs.models;

[BsonIgnoreExtraElements]
public sealed class SsoConfigurationLog : AuditLog
{
    /// <summary>
    /// Imported with using static above, so the enum can be named without the class prefix.
    /// </summary>
    public enum SsoConfigurationLogResult { Success, Error }

    /// <summary>
    /// The entry is attributed to the acting user's Id and UserName, not to the system account.
    /// </summary>
    public static SsoConfigurationLog CreateLog(SsoConfig ssoConfig, User user, SsoConfigurationLogResult result) => new()
    {
        UserId = user.Id,
        UserName = user.UserName,
        LogAuditLogLevel = result == SsoConfigurationLogResult.Success ? AuditLogLevel.Info : AuditLogLevel.Error,
        Category = CategoryType.Settings,
        LogType = LogType.SsoConfiguration,
        Details = GetDetails(ssoConfig, user, result),
        TimeStamp = DateTime.UtcNow
    };

    /// <summary>
    /// The success text includes the configured SsoType, while the failure text omits it. Any
    /// result other than Success or Error, such as a cast integer, throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static String GetDetails(SsoConfig ssoConfig, User user, SsoConfigurationLogResult result) =>
        result switch
        {
            SsoConfigurationLogResult.Success => $"{user.GetNiceName()} changed single sign on configuration ({ssoConfig.SsoType}).",
            SsoConfigurationLogResult.Error => @$"{user.GetNiceName()} tried to changed the single sign on configuration, but failed.",
            _ => throw new ArgumentOutOfRangeException(nameof(result))
        };
}
