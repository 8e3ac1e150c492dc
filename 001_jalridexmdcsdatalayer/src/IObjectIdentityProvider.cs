/*
 * Declares how object identity records are stored: adding one, appending an action, finding one by
 * its full identifying key, deleting a set by id and streaming all records in pages.
 */
using jalridex.mdcs.models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.data.layer
{
    public interface IObjectIdentityProvider
    {
        Task<bool> Add(ObjectIdentity objectIdentity, CancellationToken cancellationToken = default);

        Task<bool> UpdateActions(string objectId, KeyValuePair<ObjectAction, ObjectActionDetails> action, CancellationToken cancellationToken = default);

        Task<ObjectIdentity> Get(
            string objectPath,
            string storageFileHash,
            string storageId,
            DateTime lastModifiedTime,
            ProcessingType processingType,
            CancellationToken cancellationToken = default);

        Task<DbDeleteResult> DeleteByIds(IEnumerable<string> objectIdentitiesId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Results arrive one page at a time, each an enumerable of records, with the page size set
        /// by pageSize and 1000 by default.
        /// </summary>
        IAsyncEnumerable<IEnumerable<ObjectIdentity>> GetAllPaginated(int pageSize = 1000, CancellationToken cancellationToken = default);
    }
}
