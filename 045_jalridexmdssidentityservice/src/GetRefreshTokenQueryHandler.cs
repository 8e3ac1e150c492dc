/*
 * Reads refresh tokens for three QueryToCall values: all expired tokens of a user id, or a single
 * token found by its token string, given either encrypted or as plain text. The token-string
 * lookups load every stored token and decrypt each TokenString with the factory's current AES
 * instance. They fall back to a second instance on cryptographic or invalid-operation errors and
 * return the first ordinal match as a DTO. A miss or an unknown query type gives the not-found
 * response, while an exception gives the generic error response.
 */
using MediatR;

namespace jalridex.mdss.identity.service;

using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog;

internal sealed class GetRefreshTokenQueryHandler(IRefreshTokenRepository refreshTokenRepository, IManagedAesFactory managedAesFactory)
    : IRequestHandler<GetRefreshTokenQueryRequest, GetRefreshTokenQueryResponse>
{
    private IRefreshTokenRepository _refreshTokenRepository = refreshTokenRepository;
    private IManagedAesFactory _managedAesFactory = managedAesFactory;
    
    public async Task<GetRefreshTokenQueryResponse> Handle(GetRefreshTokenQueryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            switch (request.QueryToCall)
            {
                case RefreshTokensQueryType.ByTokenString:
                    return await HandleGetRefreshTokenByTokenString(request, cancellationToken);

                // Input is used as the user id. Success is returned whatever the number of tokens,
                // so an empty set is not an error.
                case RefreshTokensQueryType.AllExpiredByUserId:
                    IEnumerable<AuthToken> allExpiredTokens = await _refreshTokenRepository.GetAllExpiredByUserId(request.Input, cancellationToken);
                    return new GetRefreshTokenQueryResponse
                    {
                        Result  = GetRefreshTokenQueryResponse.ResultType.Success,
                        AuthTokens = allExpiredTokens.ToDtos()
                    };

                case RefreshTokensQueryType.ByDecryptedTokenString:
                    return await HandleGetRefreshTokenByDecryptedTokenString(request, cancellationToken);
                    
                // Query types not handled above return not-found without querying the repository.
                default:
                    return new GetRefreshTokenQueryResponse()
                    {
                        Result = GetRefreshTokenQueryResponse.ResultType.Error,
                        ResponseKey = "REST_API_MSG_REFRESH_TOKEN_NOT_FOUND",
                        ResponseMessage = "Failed to get refresh token"
                    };
            }
        }
        catch (Exception e)
        {
            // This includes any non-cryptographic exception from the first decryption attempt in
            // either helper.
            Log.Error(e, "Failed to get refresh token.");
            return new GetRefreshTokenQueryResponse()
            {
                Result = GetRefreshTokenQueryResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }

    /// <summary>
    /// Input here is the encrypted token string and is decrypted once. If that fails, not-found is
    /// returned before any stored token is decrypted.
    /// </summary>
    private async Task<GetRefreshTokenQueryResponse> HandleGetRefreshTokenByTokenString(GetRefreshTokenQueryRequest request,
        CancellationToken cancellationToken)
    {
        // In the new encrypted refresh token implementation, the Input is encrypted
        // We need to decrypt the input to match against the database
        
        IEnumerable<AuthToken> allTokens = await _refreshTokenRepository.GetAll(cancellationToken);
        
        // Decrypt the input token string
        string? decryptedInput = TryDecryptTokenInput(request.Input);
        
        if (decryptedInput == null)
        {
            // If we can't decrypt the input, no tokens will match
            return new GetRefreshTokenQueryResponse()
            {
                Result = GetRefreshTokenQueryResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_REFRESH_TOKEN_NOT_FOUND",
                ResponseMessage = "Failed to get refresh token"
            };
        }
        
        foreach (var token in allTokens)
        {
            // Decrypt the stored token for comparison
            string? decryptedToken = TryDecryptToken(token.TokenString);
            
            // The two plaintexts are compared ordinally; the first match wins, and later tokens
            // are not decrypted.
            if (decryptedToken != null && string.Equals(decryptedToken, decryptedInput, StringComparison.Ordinal))
            {
                return new GetRefreshTokenQueryResponse()
                {
                    Result = GetRefreshTokenQueryResponse.ResultType.Success,
                    RefreshToken = token.ToDtoNullable()
                };
            }
        }
        
        return new GetRefreshTokenQueryResponse()
        {
            Result = GetRefreshTokenQueryResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_REFRESH_TOKEN_NOT_FOUND",
            ResponseMessage = "Failed to get refresh token"
        };
    }
    
    /// <summary>
    /// Runs the same scan as HandleGetRefreshTokenByTokenString, but Input is already plain text
    /// and is compared as given, without decryption.
    /// </summary>
    private async Task<GetRefreshTokenQueryResponse> HandleGetRefreshTokenByDecryptedTokenString(GetRefreshTokenQueryRequest request,
        CancellationToken cancellationToken)
    {
        // In the new encrypted refresh token implementation, the Input is the decrypted token
        // We need to decrypt stored tokens to match against the database
        
        IEnumerable<AuthToken> allTokens = await _refreshTokenRepository.GetAll(cancellationToken);
        
        foreach (var token in allTokens)
        {
            // Decrypt the stored token for comparison
            string? decryptedToken = TryDecryptToken(token.TokenString);
            
            if (decryptedToken != null && string.Equals(decryptedToken, request.Input, StringComparison.Ordinal))
            {
                return new GetRefreshTokenQueryResponse()
                {
                    Result = GetRefreshTokenQueryResponse.ResultType.Success,
                    RefreshToken = token.ToDtoNullable()
                };
            }
        }
        
        return new GetRefreshTokenQueryResponse()
        {
            Result = GetRefreshTokenQueryResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_REFRESH_TOKEN_NOT_FOUND",
            ResponseMessage = "Failed to get refresh token"
        };
    }
    
    /// <summary>
    /// The current instance is tried first; only InvalidOperationException or
    /// CryptographicException moves on to the fallback instance. A fallback failure is logged and
    /// gives null, which the callers treat as no match.
    /// </summary>
    private string? TryDecryptToken(string tokenString)
    {
        try
        {
            var managedAes = _managedAesFactory.CreateManagedAes();
            return managedAes.DecryptUtf8FromBase64(tokenString);
        }
        catch (Exception ex) when (ex is InvalidOperationException || ex is System.Security.Cryptography.CryptographicException)
        {
            try
            {
                var managedAes = _managedAesFactory.CreateManagedAesUsingObfuscatedKey();
                return managedAes.DecryptUtf8FromBase64(tokenString);
            }
            catch (Exception fallbackEx)
            {
                Log.Warning(fallbackEx, "Failed to decrypt token string with both current and legacy keys");
                return null;
            }
        }
    }
    
    /// <summary>
    /// Applies the same two-step decryption to the request Input; exception types other than the
    /// two filtered ones escape to Handle's catch.
    /// </summary>
    private string? TryDecryptTokenInput(string encryptedInput)
    {
        try
        {
            var managedAes = _managedAesFactory.CreateManagedAes();
            return managedAes.DecryptUtf8FromBase64(encryptedInput);
        }
        catch (Exception ex) when (ex is InvalidOperationException || ex is System.Security.Cryptography.CryptographicException)
        {
            try
            {
                var managedAes = _managedAesFactory.CreateManagedAesUsingObfuscatedKey();
                return managedAes.DecryptUtf8FromBase64(encryptedInput);
            }
            catch (Exception fallbackEx)
            {
                Log.Warning(fallbackEx, "Failed to decrypt token input with both current and legacy keys");
                return null;
            }
        }
    }
}
