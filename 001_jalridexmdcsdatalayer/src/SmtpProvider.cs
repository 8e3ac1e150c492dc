/*
 * Stores and reads the SMTP configuration as one document in the "smtp" collection through the
 * injected IDatabase. GetFirst returns the first document, and Upsert writes the given
 * configuration against an empty filter.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Driver;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public sealed class SmtpProvider : ISmtpProvider
    {
        private const string SMTPCollectionName = "smtp";

        private readonly IDatabase _database;

        public SmtpProvider(IDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        public Task<Smtp> GetFirst(CancellationToken cancellationToken = default(CancellationToken)) => _database.GetFirst<Smtp>(SMTPCollectionName, cancellationToken);

        /// <summary>
        /// FilterDefinition.Empty matches any document, so the write targets whichever document
        /// exists instead of being keyed by an id.
        /// </summary>
        public Task<bool> Upsert(Smtp updatedSmtpConfig, CancellationToken cancellationToken = default(CancellationToken)) => _database.UpsertOne(FilterDefinition<Smtp>.Empty, updatedSmtpConfig, SMTPCollectionName, cancellationToken);
    }
}
