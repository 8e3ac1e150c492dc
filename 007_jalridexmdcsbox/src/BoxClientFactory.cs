/*
 * Creates admin and per-user Box clients from stored credentials. Each creation runs through one
 * Box retry policy, which the constructor requests once and shares with every initializer it
 * builds. Admin creation decrypts the secret credential fields, builds a BoxConfig and executes a
 * BoxAdminClientInitializer. User creation executes a BoxUserClientInitializer against an existing
 * admin client. The BoxCredentialsMessage overloads copy the message into BoxCredentials and reuse
 * those paths, so a user client made from a message takes two retried steps: admin first, then
 * user.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Config;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Polly;
using Polly.Retry;

namespace jalridex.mdcs.box
{
    public sealed class BoxClientFactory : IBoxClientFactory
    {
        private readonly IManagedAesFactory _managedAesFactory;
        private readonly IAsyncPolicy _boxRetryPolicy;

        public BoxClientFactory(
            IManagedAesFactory managedAesFactory,
            IBoxRetryPolicyFactory retryPolicyFactory)
        {
            _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
            var policyFactory = retryPolicyFactory ?? throw new ArgumentNullException(nameof(retryPolicyFactory));
            // The policy is created once here, so all clients built by this factory share one
            // policy instance.
            _boxRetryPolicy = policyFactory.CreateBoxRetryPolicy();
        }

        public async Task<IBoxClient> CreateAdminClient(BoxCredentials storageCredentials,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Only ClientSecret, PrivateKey and JwtPrivateKeyPassword are decrypted. ClientId,
            // EnterpriseId and JwtPublicKeyId go in exactly as stored.
            return await new BoxAdminClientInitializer(
                new BoxConfig(
                    storageCredentials.ClientId,
                    DecryptKey(storageCredentials.ClientSecret),
                    storageCredentials.EnterpriseId,
                    DecryptKey(storageCredentials.PrivateKey),
                    DecryptKey(storageCredentials.JwtPrivateKeyPassword),
                    storageCredentials.JwtPublicKeyId),
                _boxRetryPolicy).Execute(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task<IBoxClient> CreateUserClient(string userId, IBoxClient adminClient,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            return await new BoxUserClientInitializer(adminClient, userId, _boxRetryPolicy).Execute(cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public Task<IBoxClient> CreateAdminClient(BoxCredentialsMessage storageCredentials,
            CancellationToken cancellationToken = default)
        {
            // The fields are copied unchanged and are still encrypted. Decryption happens in the
            // BoxCredentials overload.
            return CreateAdminClient(new BoxCredentials
            {
                ClientId = storageCredentials.ClientId,
                ClientSecret = storageCredentials.ClientSecret,
                EnterpriseId = storageCredentials.EnterpriseId,
                PrivateKey = storageCredentials.PrivateKey,
                JwtPrivateKeyPassword = storageCredentials.JwtPrivateKeyPassword,
                JwtPublicKeyId = storageCredentials.JwtPublicKeyId
            }, cancellationToken);
        }

        public async Task<IBoxClient> CreateUserClient(BoxCredentialsMessage storageCredentials, string userId,
            CancellationToken cancellationToken = default)
        {
            var adminClient = await CreateAdminClient(storageCredentials, cancellationToken).ConfigureAwait(false);
            return await CreateUserClient(userId, adminClient, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Decrypts Base64 ciphertext to UTF-8 text and asks the factory for a fresh cipher object
        /// on every call, so building one admin client creates three of them.
        /// </summary>
        private string DecryptKey(string key)
        {
            return _managedAesFactory.CreateManagedAes().DecryptUtf8FromBase64(key);
        }
    }
}
