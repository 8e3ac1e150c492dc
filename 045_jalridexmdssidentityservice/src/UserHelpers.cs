/*
 * Supports login and account changes for local users. LoginDelayHandler grows and clears a
 * per-user lockout; ValidateUserHelper checks names, emails, passwords and reset tokens;
 * NewUserRequestHelper announces new users on the event bus; UpdateUserHelper changes passwords
 * and removes API keys. PasswordHasher computes and verifies salted hashes in several algorithms,
 * and new hashes are always Argon2id. A failed password check feeds the lockout through
 * LoginDelayHandler.
 */
using System.Globalization;
using System.Security.Cryptography;
using jalridex.mdss.eventbus;

namespace jalridex.mdss.identity.service;

internal sealed class LoginDelayHandler(IUserRepository userRepository) : ILoginDelayHandler
{
    /// <summary>The delay doubles with each failure: 1 s, 2 s, 4 s and so on.</summary>
    public async Task IncreaseLoginDelayTime(User user, CancellationToken cancellationToken)
    {
        // Zero means no recent failure, so the first failure starts the delay at 1 s. Each later
        // failure doubles it, so 4 s becomes 8 s. The same update stamps the failure with the
        // current UTC time.
        var newDelay = user.IncrementalLoginDelay == TimeSpan.Zero ? TimeSpan.FromSeconds(1) : user.IncrementalLoginDelay * 2;
        await userRepository.Update(user.Id, UserUpdateDefinitions.AccountSecurity(newDelay, DateTime.UtcNow), cancellationToken);
    }

    /// <summary>
    /// DateTime.MinValue plus a zero delay lies in the past, so IsAccountTemporarilyDisabled
    /// returns false right after a reset.
    /// </summary>
    public async Task ResetLoginDelayTime(User user, CancellationToken cancellationToken) =>
        await userRepository.Update(user.Id, UserUpdateDefinitions.AccountSecurity(TimeSpan.Zero, DateTime.MinValue), cancellationToken);

    /// <summary>
    /// The account stays locked until the last failure time plus the current delay: a failure at
    /// 10:00:00 with an 8 s delay locks it until 10:00:08.
    /// </summary>
    public bool IsAccountTemporarilyDisabled(User user) =>
        DateTime.UtcNow < user.FailedLoginDate + user.IncrementalLoginDelay;

    public Dictionary<string, string> GetWaitTime(User user)
    {
        var wait = user.FailedLoginDate + user.IncrementalLoginDelay - DateTime.UtcNow;
        // Whole minutes are reported when at least one remains, else whole seconds: 90 s left
        // gives minutes 1, and 45 s left gives seconds 45. Both values are truncated, not rounded.
        return (int)wait.TotalMinutes != 0
            ? new() { ["minutesToWaitUntilTryingAgain"] = ((int)wait.TotalMinutes).ToString(CultureInfo.InvariantCulture) }
            : new() { ["secondsToWaitUntilTryingAgain"] = ((int)wait.TotalSeconds).ToString(CultureInfo.InvariantCulture) };
    }
}

internal sealed class ValidateUserHelper(IUserRepository userRepository, ILoginDelayHandler loginDelayHandler,
    IResetTokenRepository resetTokenRepository) : IValidateUserHelper
{
    /// <summary>Passwords refused as too common; a deployment may list more in common-passwords.txt beside the service.</summary>
    private static readonly Lazy<HashSet<string>> CommonPasswords = new(() =>
    {
        var file = Path.Combine(AppContext.BaseDirectory, "common-passwords.txt");
        var list = new HashSet<string>(StringComparer.Ordinal) { "123456789012", "password1234", "passwordpassword", "qwertyuiopas", "111111111111", "aaaaaaaaaaaa" };
        if (System.IO.File.Exists(file))
            list.UnionWith(System.IO.File.ReadLines(file));
        return list;
    });

    public async Task<bool> IsLocalUserNameUsed(User user, CancellationToken cancellationToken) =>
        (await userRepository.GetByUserName(user.UserName, cancellationToken)) is { SsoUserId: null };

    public async Task<bool> IsLocalEmailUsed(string email, CancellationToken cancellationToken) =>
        (await userRepository.GetByEmail(email, cancellationToken)) is { SsoUserId: null };

    public Task<bool> IsPasswordCommon(string password, CancellationToken cancellationToken = default) =>
        Task.FromResult(CommonPasswords.Value.Contains(password));

    public bool DoesPasswordHashMatch(User user, string password)
    {
        // Users with no stored algorithm are verified as HmacSha512.
        if (PasswordHasher.VerifyHash(password, user.PasswordHash, user.PasswordSalt, user.PasswordHashAlgorithm ?? PasswordHashAlgorithm.HmacSha512))
            return true;
        // On a mismatch the method waits for the repository update that lengthens the lockout, so
        // every failed check also pushes back the next allowed attempt.
        loginDelayHandler.IncreaseLoginDelayTime(user, CancellationToken.None).GetAwaiter().GetResult();
        return false;
    }

    public bool DoesPasswordsMatch(string password, string passwordConfirmation) => string.Equals(password, passwordConfirmation, StringComparison.Ordinal);

    public async Task<bool> IsSecureTokenValid(string secureToken, CancellationToken cancellationToken = default) =>
        await resetTokenRepository.GetBySecureToken(secureToken, cancellationToken) is { } token
        && token.StartValidityTime <= DateTime.UtcNow && DateTime.UtcNow <= token.EndValidityTime;
}

internal sealed class NewUserRequestHelper(IEventBusService eventBusService, ITenantProvider tenantProvider) : INewUserRequestHelper
{
    public Task PublishNewUserEvent(string userId, string userFullName, string userEmail, string userName, bool isUserRequestProcessed,
        bool isUserAccountActivated, string processedByUserId, CancellationToken cancellationToken) =>
        eventBusService.PublishNewUserEvent(new NewUserEvent
        {
            TenantId = EnvironmentVariable.MultiTenantEnabled ? tenantProvider.TenantId : string.Empty, UserId = userId, UserEmail = userEmail, UserFullName = userFullName, UserName = userName,
            IsUserRequestProcessed = isUserRequestProcessed, ProcessedByUserId = processedByUserId, IsUserAccountActivated = isUserAccountActivated,
            AccountActivationDate = DateTime.UtcNow, AccountRegistrationDate = DateTime.UtcNow
        }, cancellationToken);
}

internal sealed class UpdateUserHelper(IApiKeyRepository apiKeyRepository, IUserRepository userRepository) : IUpdateUserHelper
{
    public Task<bool> RemoveUserApiKeys(string userId, CancellationToken cancellationToken) =>
        apiKeyRepository.DeleteByUserId(userId, cancellationToken);

    public async Task<UpdateUserPipelineResponse> UpdateUserPassword(User user, string newPassword, CancellationToken cancellationToken)
    {
        // Always hashes with Argon2id, whatever the user had before. Hash, salt and algorithm are
        // stored in one update so they always agree, which means a password change moves an older
        // hash to Argon2id.
        var (hash, salt) = PasswordHasher.HashPassword(newPassword, PasswordHashAlgorithm.Argon2id);
        var updated = await userRepository.Update(user.Id, s => s
            .SetProperty(u => u.PasswordHash, hash).SetProperty(u => u.PasswordSalt, salt)
            .SetProperty(u => u.PasswordHashAlgorithm, PasswordHashAlgorithm.Argon2id), cancellationToken);
        return updated
            ? new UpdateUserPipelineResponse { Result = HandlerResponse.ResultType.Success, ResponseKey = UiLocalizationKey.Success, ResponseMessage = "Successful request" }
            : new UpdateUserPipelineResponse { Result = HandlerResponse.ResultType.Error, ResponseKey = UiLocalizationKey.AnErrorOccurred, ResponseMessage = "An error occurred" };
    }
}

/// <summary>Salted password hashes; new hashes are Argon2id, the older algorithms stay verifiable.</summary>
internal static class PasswordHasher
{
    private const int SaltSize = 16;
    private const int HashSize = 32;
    /// <summary>
    /// The PBKDF2 iteration count and the Argon2id settings are not stored with the hash, so
    /// changing any of them makes existing hashes of that algorithm fail to verify.
    /// </summary>
    private const int Pbkdf2Iterations = 100_000;

    public static (byte[] Hash, byte[] Salt) HashPassword(string password, PasswordHashAlgorithm algorithm)
    {
        // HmacSha512 gets a 128-byte salt, which it uses as the HMAC key; every other algorithm
        // gets 16 bytes.
        var salt = RandomNumberGenerator.GetBytes(algorithm == PasswordHashAlgorithm.HmacSha512 ? 128 : SaltSize);
        return (Compute(password, salt, algorithm), salt);
    }

    public static bool VerifyHash(string? password, byte[]? hash, byte[]? salt, PasswordHashAlgorithm algorithm)
    {
        // Scrypt has no branch in Compute, so it is refused here rather than reaching the throwing
        // default.
        if (password is null || hash is null || salt is null || algorithm == PasswordHashAlgorithm.Scrypt)
            return false;
        // FixedTimeEquals takes the same time wherever the bytes differ, and returns false when
        // the lengths differ.
        return CryptographicOperations.FixedTimeEquals(Compute(password, salt, algorithm), hash);
    }

    private static byte[] Compute(string password, byte[] salt, PasswordHashAlgorithm algorithm)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(password);
        switch (algorithm)
        {
            case PasswordHashAlgorithm.HmacSha512:
                return HMACSHA512.HashData(salt, bytes);
            case PasswordHashAlgorithm.Pbkdf2:
                return Rfc2898DeriveBytes.Pbkdf2(bytes, salt, Pbkdf2Iterations, HashAlgorithmName.SHA256, HashSize);
            case PasswordHashAlgorithm.Sha256Legacy:
                return SHA256.HashData([.. salt, .. bytes]);
            case PasswordHashAlgorithm.Argon2id:
                // This library counts MemorySize in kilobytes, so each hash uses about 19 MB, with
                // 2 lanes and 3 passes.
                using (var argon2 = new Konscious.Security.Cryptography.Argon2id(bytes) { Salt = salt, DegreeOfParallelism = 2, Iterations = 3, MemorySize = 19456 })
                    return argon2.GetBytes(HashSize);
            default:
                throw new ArgumentOutOfRangeException(nameof(algorithm));
        }
    }
}
