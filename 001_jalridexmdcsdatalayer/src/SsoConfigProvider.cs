/*
 * Reads and writes the SSO configuration in the "ssoconfigs" collection through the injected
 * database wrapper, with no filter by id.
 */
using MongoDB.Driver;
using jalridex.mdcs.models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.data.layer
{
    internal sealed class SsoConfigProvider : ISsoConfigProvider
    {
        private readonly IDatabase _database;

        #region constructor

        public SsoConfigProvider(IDatabase database)
        {
            // Rejecting null here means neither method can meet a missing database.
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        #endregion constructor

        public Task<SsoConfig> GetFirst(CancellationToken cancellationToken = default) => _database.GetFirst<SsoConfig>("ssoconfigs", cancellationToken);

        /// <summary>
        /// The empty filter matches any stored document, so the write targets whatever config
        /// exists rather than one picked by id.
        /// </summary>
        public Task<bool> Upsert(SsoConfig ssoConfig, CancellationToken cancellationToken = default) => _database.UpsertOne(FilterDefinition<SsoConfig>.Empty, ssoConfig, "ssoconfigs", cancellationToken);
    }
}
