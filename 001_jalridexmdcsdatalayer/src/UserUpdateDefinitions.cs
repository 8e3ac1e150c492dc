/*
 * Builds partial updates for user documents, each setting one or a few fields and leaving the rest
 * as stored. Single-field builders are combined into larger updates for SSO-owned properties and
 * for a password change. The password hash and salt setters are private, so they can only be
 * reached as a pair.
 */
using MongoDB.Driver;
using jalridex.mdcs.models;


namespace jalridex.mdcs.data.layer
{
    public static class UserUpdateDefinitions
    {
        public static UpdateDefinition<User> Role(UserRole role)
        {
            return Builders<User>.Update.Set(e => e.Role, role);
        }

        /// <summary>
        /// Replaces the whole AccountSecurity subdocument, not individual fields inside it.
        /// </summary>
        public static UpdateDefinition<User> AccountSecurity(AccountSecurity accountSecurity)
        {
            return Builders<User>.Update.Set(e => e.AccountSecurity, accountSecurity);
        }

        public static UpdateDefinition<User> Email(string email)
        {
            return Builders<User>.Update.Set(e => e.Email, email);
        }

        public static UpdateDefinition<User> FullName(string fullName)
        {
            return Builders<User>.Update.Set(e => e.FullName, fullName);
        }

        /// <summary>
        /// Hash and salt are written in one update so a stored hash is never left paired with the
        /// old salt.
        /// </summary>
        /// <summary>
        /// The fields an identity provider owns; password and account security stay as stored.
        /// </summary>
        public static UpdateDefinition<User> SsoUserProperties(User user)
        {
            // Combines three single-field updates and chains a fourth Set, giving one update that
            // writes Email, FullName, Role and UserName together.
            return Builders<User>.Update.Combine(Email(user.Email), FullName(user.FullName), Role(user.Role))
                .Set(e => e.UserName, user.UserName);
        }

        /// <summary>
        /// No hashing is done here; the bytes are stored exactly as passed.
        /// </summary>
        public static UpdateDefinition<User> UserUpdatePasswordDefinition(byte[] passwordHash, byte[] passwordSalt)
        {
            return Builders<User>.Update.Combine(new[]
            {
                PasswordHash(passwordHash),
                PasswordSalt(passwordSalt)
            });
        }

        private static UpdateDefinition<User> PasswordHash(byte[] passwordHash)
        {
            return Builders<User>.Update.Set(e => e.PasswordHash, passwordHash);
        }

        private static UpdateDefinition<User> PasswordSalt(byte[] passwordSalt)
        {
            return Builders<User>.Update.Set(e => e.PasswordSalt, passwordSalt);
        }
    }
}
