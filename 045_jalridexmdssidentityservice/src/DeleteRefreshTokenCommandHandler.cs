/*
 * Deletes refresh tokens in one of five ways chosen by QueryToCall: by user id, by stored token
 * id, by encrypted token string, all expired tokens, or multiple sessions for an encrypted user
 * id. The token-string path loads every stored token and decrypts the Input and each stored token
 * with the factory's AES instance. It tries a second factory instance when the first throws a
 * cryptographic or invalid-operation error, then deletes the first ordinal match. Failures on the
 * normal path return the shared GetErrorResponse, and exceptions that escape a path become a
 * generic error response.
 */
using MediatR;

namespace jalridex.mdss.identity.service;

using jalridex.mdss.database.common;
using Serilog;

internal sealed class DeleteRefreshTokenCommandHandler(IRefreshTokenRepository refreshTokenRepository, IManagedAesFactory managedAesFactory) 
    : IRequestHandler<DeleteRefreshTokenCommandRequest, DeleteRefreshTokenCommandResponse>
{
    private IRefreshTokenRepository _refreshTokenRepository = refreshTokenRepository;
    private IManagedAesFactory _managedAesFactory = managedAesFactory;
    
    public async Task<DeleteRefreshTokenCommandResponse> Handle(DeleteRefreshTokenCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            switch (request.QueryToCall)
            {
                case DeleteRefreshTokenQueryType.ByUserId:
                {
                    if (request.Input == null)
                    {
                        return GetErrorResponse();
                    }
                    
                    // DeletedCount carries the repository's count only when the deleted flag is
                    // true. A false flag returns the error response and drops the count.
                    var (deleted, count) = await _refreshTokenRepository.DeleteAllByUserIdWithCount(request.Input, cancellationToken);

                    return !deleted ? GetErrorResponse() : new DeleteRefreshTokenCommandResponse { DeletedCount = count };
                }
                case DeleteRefreshTokenQueryType.MultipleSessions:
                    return await HandleDeleteMultipleSessions(request, cancellationToken);
                case DeleteRefreshTokenQueryType.ById:
                    return await HandleGetByIdRequest(request, cancellationToken);
                case DeleteRefreshTokenQueryType.ByTokenString:
                    return await HandleDeleteRefreshTokenByTokenString(request, cancellationToken);
                // Takes no Input, so this handler does not scope the deletion to any user.
                case DeleteRefreshTokenQueryType.ByExpiredTokens:
                {
                    var (deleted, count) = await _refreshTokenRepository.DeleteAllExpiredTokensWithCount(cancellationToken);
                    return !deleted ? GetErrorResponse() : new DeleteRefreshTokenCommandResponse { DeletedCount = count };
                }
                // Any QueryToCall value not listed above returns the error response without
                // touching the repository.
                default:
                    return GetErrorResponse();
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to delete refresh token.");
            return new DeleteRefreshTokenCommandResponse()
            {
                Result = DeleteRefreshTokenCommandResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }

    /// <summary>
    /// Input is the stored token's id. A null Input short-circuits before Delete is called, and a
    /// successful delete reports DeletedCount 1.
    /// </summary>
    private async Task<DeleteRefreshTokenCommandResponse> HandleGetByIdRequest(DeleteRefreshTokenCommandRequest request, CancellationToken cancellationToken)
    {
        var response = request.Input != null && await _refreshTokenRepository.Delete(request.Input, cancellationToken)
            ? new DeleteRefreshTokenCommandResponse { DeletedCount = 1 }
            : GetErrorResponse();

        return response;
    }

    private async Task<DeleteRefreshTokenCommandResponse> HandleDeleteRefreshTokenByTokenString(DeleteRefreshTokenCommandRequest request,
        CancellationToken cancellationToken)
    {
        // In the new encrypted refresh token implementation:
        // 1. The Input is encrypted (i.e., the client sends an encrypted token string)
        // 2. The stored refresh token is encrypted
        // 3. We need to decrypt the input to match against the database
        
        if (request.Input == null)
        {
            return GetErrorResponse();
        }
        
        // Every stored token is fetched, and each one is decrypted in the loop below, so the cost
        // grows with the number of stored tokens.
        IEnumerable<AuthToken> allTokens = await _refreshTokenRepository.GetAll(cancellationToken);
        
        // The input is already encrypted, so we can directly use it to decrypt
        string? decryptedInput = TryDecryptTokenInput(request.Input);
        
        if (decryptedInput == null)
        {
            // If we can't decrypt the input, no tokens will match
            return GetErrorResponse();
        }
        
        // Stored tokens that fail with both keys come back null and are skipped. The first ordinal
        // match is deleted by its Id and ends the scan, so at most one token is removed.
        foreach (var token in allTokens)
        {
            // Decrypt the stored token for comparison
            string? decryptedToken = TryDecryptToken(token.TokenString);
            
            if (decryptedToken != null && string.Equals(decryptedToken, decryptedInput, StringComparison.Ordinal))
            {
                await _refreshTokenRepository.Delete(token.Id, cancellationToken);
                return new DeleteRefreshTokenCommandResponse { DeletedCount = 1 };
            }
        }
        
        return GetErrorResponse();
    }
    
    private async Task<DeleteRefreshTokenCommandResponse> HandleDeleteMultipleSessions(DeleteRefreshTokenCommandRequest request,
        CancellationToken cancellationToken)
    {
        if (request.Input == null)
        {
            return GetErrorResponse();
        }

        // Input here is the encrypted user id. Unlike the token-string path, only the current AES
        // instance is tried, and an exception of any type returns the error response.
        string decryptedUserId;
        try
        {
            var managedAes = _managedAesFactory.CreateManagedAes();
            decryptedUserId = managedAes.DecryptUtf8FromBase64(request.Input);
        }
        catch (Exception)
        {
            return GetErrorResponse();
        }

        var isDeleted = await _refreshTokenRepository.DeleteMultipleSessionsExceptCurrentUser(decryptedUserId, cancellationToken);
        // On success, DeletedCount stays at its default 0, since this repository call returns only
        // a flag.
        return isDeleted ? new DeleteRefreshTokenCommandResponse() : GetErrorResponse();
    }

    // Helper methods for decryption
    private string? TryDecryptTokenInput(string encryptedInput)
    {
        // Only InvalidOperationException or CryptographicException from the first attempt triggers
        // the fallback instance; any other exception type escapes to Handle's catch. A failure of
        // the fallback is logged as a warning and yields null.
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

    /// <summary>
    /// Applies the same two-step decryption as TryDecryptTokenInput to stored TokenString values;
    /// only the warning text differs.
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
    /// Shared response for a missing Input, a failed decryption, no matching token, a false
    /// repository result and an unknown query type.
    /// </summary>
    private static DeleteRefreshTokenCommandResponse GetErrorResponse()
    {
        return new DeleteRefreshTokenCommandResponse()
        {
            Result = DeleteRefreshTokenCommandResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_DELETE_REFRESH_TOKEN_FAILED",
            ResponseMessage = "Failed to remove refresh tokens"
        };
    }
}
