/*
 * Encrypts or decrypts stored credential text with AES from an IManagedAesFactory. The
 * scope-factory overload resolves that factory from a new scope, made with CreateScopeForTenant
 * when a tenantId is given, then hands off to the factory overload.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace jalridex.mdcs.common;

public enum CredentialAction
{
    Create,
    Read,
    Encrypt,
    Decrypt,
    DecryptCredentials
}

public static class CredentialHelper
{
    /// <summary>
    /// Encrypts (Create, Encrypt) or decrypts (Read, Decrypt, DecryptCredentials) a stored
    /// credentials text with the AES of the given tenant. Returns null when the text cannot be
    /// decrypted.
    /// </summary>
    public static string? ProcessCredentials(string credentials, IServiceScopeFactory serviceScopeFactory,
        CredentialAction action, string? tenantId = null)
    {
        // The scope is disposed only after the synchronous call below returns, so the resolved
        // factory is used while its scope is still alive.
        using var scope = tenantId is null ? serviceScopeFactory.CreateScope() : serviceScopeFactory.CreateScopeForTenant(tenantId);
        return ProcessCredentials(credentials, scope.ServiceProvider.GetRequiredService<IManagedAesFactory>(), action);
    }

    public static string? ProcessCredentials(string credentials, IManagedAesFactory managedAesFactory, CredentialAction action)
    {
        var managedAes = managedAesFactory.CreateManagedAes();
        // Every action other than Create and Encrypt falls through to decryption, including Read.
        if (action is CredentialAction.Create or CredentialAction.Encrypt)
            return managedAes.EncryptUtf8ToBase64(credentials);

        // Only decryption is guarded: an encryption failure propagates to the caller, while these
        // three exception types become a logged null.
        try
        {
            return managedAes.DecryptUtf8FromBase64(credentials);
        }
        catch (Exception e) when (e is CryptographicException or FormatException or ArgumentException)
        {
            Log.Error(e, "Unable to decrypt credentials ({action})", action);
            return null;
        }
    }
}
