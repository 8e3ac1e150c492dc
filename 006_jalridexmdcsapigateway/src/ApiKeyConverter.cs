/*
 * Copies an API key model into its DTO. A private overload, chosen by the key type, rebuilds the
 * details object, and any type other than User throws ArgumentOutOfRangeException.
 */
using System;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class ApiKeyConverter
    {
        internal static ApiKeyDto ConvertToDto(ApiKey apiKey)
        {
            return new ApiKeyDto
            {
                Id = apiKey.Id,
                Value = apiKey.Value,
                Scope = apiKey.Scope,
                Type = apiKey.Type,
                Details = ConvertToDto(apiKey.Type, apiKey.Details),
                CreatedAt = apiKey.CreatedAt
            };
        }

        private static ApiKeyDetailsDto ConvertToDto(ApiKeyType type, ApiKeyDetails details)
        {
            if (type == ApiKeyType.User)
            {
                if (details is not ApiKeyUserDetails apiKeyUserDetails)
                {
                    // A null or non-user details object still yields an empty user DTO rather than
                    // null, so UserId keeps its default.
                    return new ApiKeyUserDetailsDto();
                }

                return new ApiKeyUserDetailsDto
                {
                    UserId = apiKeyUserDetails.UserId
                };
            }
            
            throw new ArgumentOutOfRangeException(nameof(type));
        }
    }
}
