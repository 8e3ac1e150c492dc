/*
 * Builds Settings-category audit entries for HTTPS certificate changes, with the level chosen by
 * the caller and a message naming the action and the user's display name.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;
public sealed class CertificateLog : LogMessageDto
{
	public static CertificateLog CreateLog(CertificateLogType logType, CertificateLogAction action, UserDto user, AuditLogLevel logAuditLogLevel)
	{
		return new CertificateLog() 
		{ 
			UserId = user.Id,
			UserName = user.UserName,
			LogAuditLogLevel = logAuditLogLevel,
			Category = CategoryType.Settings,
			LogType = LogType.Certificates,
			TimeStamp = DateTime.UtcNow,
			LogTemplate = GetTemplateAndDetails(logType, action, user)
		};
	}
	private static LogTemplate GetTemplateAndDetails(CertificateLogType logType, CertificateLogAction action, UserDto user)
	{
		// SslCertificate is the only log type handled; any other throws NotImplementedException.
		return logType switch
		{
			CertificateLogType.SslCertificate => new LogTemplate()
			{
				Template = "HTTPS was {ActionMessage} by {User}.",
				Tokens = [GetAction(action), user.GetNiceName()]
			},
			_ => throw new NotImplementedException(nameof(logType))
		};
	}

	/// <summary>
	/// The Enabled wording also says the certificate was updated, giving "HTTPS was enabled, and
	/// certificate was updated by {User}."; any other action throws.
	/// </summary>
	private static string GetAction(CertificateLogAction action) => action switch
	{
		CertificateLogAction.Enabled => "enabled, and certificate was updated",
		CertificateLogAction.Disabled => "disabled",
		_ => throw new ArgumentOutOfRangeException(nameof(action))
	};
}
