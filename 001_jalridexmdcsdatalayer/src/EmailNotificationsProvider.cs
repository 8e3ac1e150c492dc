using System;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Driver;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public sealed class EmailNotificationsProvider : IEmailNotificationsProvider
    {
        private const string CollectionName = "email_config";

        private readonly IDatabase _database;

        public EmailNotificationsProvider(IDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        /// <summary>
        /// The config is stored as one document; with several documents, whichever one the database
        /// returns first is used.
        /// </summary>
        public Task<EmailNotificationsConfig> GetFirst(CancellationToken cancellationToken = default)
        {
            return _database.GetFirst<EmailNotificationsConfig>(CollectionName,cancellationToken);
        }

        /// <summary>
        /// Replaces the whole document by Id, so any field left unset on the argument is
        /// overwritten in storage; with no document of that Id (the first save) it is inserted.
        /// </summary>
        public Task<bool> Update(EmailNotificationsConfig emailNotificationsConfig, CancellationToken cancellationToken = default)
        {
            return _database.UpsertOne(Builders<EmailNotificationsConfig>.Filter.Eq(c => c.Id, emailNotificationsConfig.Id), emailNotificationsConfig, CollectionName, cancellationToken);
        }
    }
}
