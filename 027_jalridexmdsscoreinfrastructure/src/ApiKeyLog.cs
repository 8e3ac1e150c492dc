/*
 * Builds audit log entries for attempts to add, update or delete an API key. CreateLog sets the
 * level to Info on success and Error on any other result, and maps the action to its own log type.
 * It gets the message text from GetTemplateAndDetails, which picks a success template or one of
 * two failure templates depending on whether a key object was passed. The tense and failure-reason
 * helpers turn enum values into the words put into the template tokens, listed in the order the
 * placeholders appear. An unmapped action or result throws ArgumentOutOfRangeException.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;
public sealed class ApiKeyLog : LogMessageDto
{
	public static ApiKeyLog CreateLog(ApiKeyDto? apiKey, ApiKeyLogAction action, UserDto user, ApiKeyLogResult result)
	{
		return new ApiKeyLog()
		{
			UserId = user.Id,
			UserName = user.UserName,
			LogAuditLogLevel = result == ApiKeyLogResult.Success ? AuditLogLevel.Info : AuditLogLevel.Error,
			Category = CategoryType.Settings,
			LogType = GetLogTypeBasedOnAction(action),
			TimeStamp = DateTime.UtcNow,
			LogTemplate = GetTemplateAndDetails(apiKey, action, user, result)
		};
	}

	private static LogTemplate GetTemplateAndDetails(ApiKeyDto? apiKey, ApiKeyLogAction action, UserDto user, ApiKeyLogResult result)
	{
		// On success the key must be non-null and at least six characters long, because only its
		// first six characters are logged: a value "abcdef123" appears as "abcdef...". Failures
		// choose their template by whether a key object is available.
		return result switch
		{
			ApiKeyLogResult.Success => new LogTemplate()
			{
				Template = "API Key \"{TruncatedAPIKey}...\" was {Action} by {User}.",
				Tokens = [apiKey!.Value[..6], GetActionTextPastTense(action), user.GetNiceName()]
			},
			_ => apiKey is null ?
				CreateUnsuccessfullLogWithoutApiKey(action, user, result) :
				CreateUnsuccessfullLogWithApiKey(apiKey, action, user, result)
		};
	}

	/// <summary>
	/// Tokens follow the placeholder order: user, present-tense action, first six characters of the
	/// key, then the reason. The same six-character rule on the key applies here.
	/// </summary>
	private static LogTemplate CreateUnsuccessfullLogWithApiKey(ApiKeyDto apiKey, ApiKeyLogAction action, UserDto user, ApiKeyLogResult result)
	{
		return new LogTemplate()
		{
			Template = "User {User} was unable to {Action} API Key \"{TruncatedAPIKey}\" because {FailureReason}.",
			Tokens = [user.GetNiceName(), GetActionTextPresentTense(action), apiKey.Value[..6], GetFailureReasonText(result)]
		};
	}

	/// <summary>
	/// Same sentence as the with-key failure, but the key token is left out because no key object
	/// was supplied.
	/// </summary>
	private static LogTemplate CreateUnsuccessfullLogWithoutApiKey(ApiKeyLogAction action, UserDto user, ApiKeyLogResult result)
	{
		return new LogTemplate()
		{
			Template = "User {User} was unable to {Action} API Key because {FailureReason}.",
			Tokens = [user.GetNiceName(), GetActionTextPresentTense(action), GetFailureReasonText(result)]
		};
	}

	/// <summary>
	/// Past-tense wording fits the success sentence "was {Action} by {User}".
	/// </summary>
	private static string GetActionTextPastTense(ApiKeyLogAction action) => action switch
	{
		ApiKeyLogAction.Add => "added",
		ApiKeyLogAction.Update => "updated",
		ApiKeyLogAction.Delete => "deleted",
		_ => throw new ArgumentOutOfRangeException(nameof(action))
	};

	/// <summary>
	/// Present-tense wording fits the failure sentence "unable to {Action}".
	/// </summary>
	private static string GetActionTextPresentTense(ApiKeyLogAction action) => action switch
	{
		ApiKeyLogAction.Add => "add",
		ApiKeyLogAction.Update => "update",
		ApiKeyLogAction.Delete => "delete",
		_ => throw new ArgumentOutOfRangeException(nameof(action))
	};

	/// <summary>
	/// Success has no entry and would throw, so this helper is only used for failure results.
	/// </summary>
	private static string GetFailureReasonText(ApiKeyLogResult failureReason) => failureReason switch
	{
		ApiKeyLogResult.FailedAction => "an unexpected error occurred",
		ApiKeyLogResult.FailedUserNotFound => "the requested user was not found",
		ApiKeyLogResult.FailedApiKeyNotFound => "the requested API Key was not found",
		ApiKeyLogResult.FailedApiKeyAlreadyExists => "an API Key with the same value already exists",
		ApiKeyLogResult.FailedEncryptionKeyRotationInProgress => "a key rotation is currently in progress",
		_ => throw new ArgumentOutOfRangeException(nameof(failureReason), failureReason, null)
	};

	/// <summary>
	/// Failure and success share one log type per action; the outcome is carried only by the log
	/// level.
	/// </summary>
	private static LogType GetLogTypeBasedOnAction(ApiKeyLogAction action) => action switch
	{
		ApiKeyLogAction.Add => LogType.ApiKeyAdd,
		ApiKeyLogAction.Update => LogType.ApiKeyUpdate,
		ApiKeyLogAction.Delete => LogType.ApiKeyDelete,
		_ => throw new ArgumentOutOfRangeException(nameof(action))
	};
}
