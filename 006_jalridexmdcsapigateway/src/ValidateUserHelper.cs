/*
 * Checks registration and login inputs against stored users and a list of common passwords, and
 * creates and verifies salted HMAC-SHA512 password hashes. User lookups go through the user
 * provider. When DoesPasswordHashMatch finds a mismatch, it asks the login delay handler to
 * lengthen that user's delay before returning false. CreatePasswordHash makes the salt and hash
 * pair that VerifyPasswordHash later recomputes and compares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using File = System.IO.File;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.api.gateway;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class ValidateUserHelper : IValidateUserHelper
    {
        private readonly IUserProvider _userProvider;
        private readonly ILoginDelayHandler _loginDelayHandler;

        public ValidateUserHelper(IUserProvider userProvider, ILoginDelayHandler loginDelayHandler)
        {
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
            _loginDelayHandler = loginDelayHandler ?? throw new ArgumentNullException(nameof(loginDelayHandler));
        }
        public async Task<bool> IsUserNameUsed(User user, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A name counts as used when the provider returns any record for it; a null result
            // means the name is free.
            return await _userProvider.GetByUserName(user.UserName, cancellationToken).ConfigureAwait(false) is not null;
        }

        public async Task<bool> IsEmailUsed(string email, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return await _userProvider.GetByEmail(email, cancellationToken).ConfigureAwait(false) is not null;
        }

        public async Task<bool> IsPasswordCommon(string password, CancellationToken cancellationToken = default)
        {
            // The list is read from disk again on every call, and each line is compared exactly,
            // case-sensitive, with no trimming.
            var commons = await File.ReadAllLinesAsync(Resources.commonPasswords, cancellationToken).ConfigureAwait(false);

            return commons.Any(x => string.Equals(x, password));
        }

        public async Task<bool> DoesPasswordHashMatch(User user, string password, CancellationToken cancellationToken)
        {
            if (VerifyPasswordHash(password, user.PasswordHash, user.PasswordSalt) is true)
            {
                return true;
            }

            // Only a mismatch raises the delay; a successful match leaves it as it was.
            await _loginDelayHandler.IncreaseLoginDelayTime(user, cancellationToken).ConfigureAwait(false);
            return false;

        }

        public bool VerifyPasswordHash(string password, IReadOnlyCollection<byte> storedHash, byte[] storedSalt)
        {
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            // 64 bytes is the SHA-512 output length, and 128 bytes is the size of the random key
            // that CreatePasswordHash stores as the salt.
            if (storedHash.Count != 64)
            {
                throw new ArgumentException("Invalid password hash.", nameof(password));
            }

            if (storedSalt.Length != 128)
            {
                throw new ArgumentException("Invalid password salt.", nameof(password));
            }

            using var hmac = new HMACSHA512(storedSalt);

            var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(password));

            // The comparison takes the same time no matter where the bytes first differ, so timing
            // does not reveal how much of the hash matched.
            return CryptographicOperations.FixedTimeEquals(hash, storedHash.ToArray());
        }

        public Password CreatePasswordHash(string password)
        {
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            // The parameterless constructor creates a random 128-byte key, which becomes this
            // password's salt.
            using var hmac = new HMACSHA512();
            return new Password
            {
                Salt = hmac.Key,
                Hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(password)),
            };
        }
    }
}
