/*
 * Reports whether a storage already exists. IStorageIdentityQueryFactory builds a query object for
 * the request's storage, and that object's CheckStorageAlreadyExists decides the answer. The
 * handler only chains the two calls and wraps the boolean in a response.
 */
using JetBrains.Annotations;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    [UsedImplicitly]
    public class StorageIdentityCheckQueryHandler :
        IRequestHandler<StorageIdentityCheckQueryRequest, StorageIdentityCheckQueryResponse>
    {
        private readonly IStorageIdentityQueryFactory _storageIdentityQueryFactory;

        public StorageIdentityCheckQueryHandler(IStorageIdentityQueryFactory storageIdentityQueryFactory) =>
            _storageIdentityQueryFactory = storageIdentityQueryFactory ?? throw new ArgumentNullException(nameof(storageIdentityQueryFactory));

        public async Task<StorageIdentityCheckQueryResponse> Handle(StorageIdentityCheckQueryRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Create is called on every request with request.Storage. The returned query is used
            // once and not kept.
            bool doesStorageAlreadyExist = await _storageIdentityQueryFactory
                .Create(request.Storage)
                .CheckStorageAlreadyExists(cancellationToken)
                .ConfigureAwait(false);

            return new StorageIdentityCheckQueryResponse { DoesStorageAlreadyExist = doesStorageAlreadyExist };
        }
    }
}
