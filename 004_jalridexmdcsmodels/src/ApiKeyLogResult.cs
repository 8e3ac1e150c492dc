/*
 * Outcome codes for an API key change, with one success and four failure reasons.
 */
namespace jalridex.mdcs.models;

public enum ApiKeyLogResult
{
    Success,
    FailedAction,
    FailedUserNotFound,
    FailedApiKeyNotFound,
    FailedApiKeyAlreadyExists
}
