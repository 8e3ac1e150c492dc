/*
 * Builds an ABAC-category audit entry, timestamped in UTC, whose template appends " by {User}." to
 * the caller's description and fills {User} with the user's display name.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class AbacLog : LogMessageDto
{
	public static AbacLog CreateLog(LogType logType, UserDto user, AuditLogLevel logLevel, string description)
	{
		return new AbacLog
		{
			UserId = user.Id,
			UserName = user.UserName,
			LogAuditLogLevel = logLevel,
			Category = CategoryType.Abac,
			LogType = logType,
			TimeStamp = DateTime.UtcNow,
			LogTemplate = new LogTemplate
			{
				Template = description + " by {User}.",
				Tokens = [user.GetNiceName()]
			}
		};
	}
}
