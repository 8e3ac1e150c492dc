/*
 * Saves a new storage and, only if that succeeds, registers a real-time scan for it. Handle calls
 * IStorageProvider.AddStorage first. A false result ends the request with FailedToAddStorage plus
 * a message key and text, and no scan is created. On success, Handle adds Scan.CreateRealTimeScan
 * for the storage id through IScanProvider and reports Success.
 */
using JetBrains.Annotations;
using MediatR;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    [UsedImplicitly]
    internal sealed class PersistStorageCommandHandler : IRequestHandler<PersistStorageCommandRequest, PersistStorageCommandResponse>
    {
        private readonly IStorageProvider _storageProvider;
        private readonly IScanProvider _scanProvider;

        public PersistStorageCommandHandler(IStorageProvider storageProvider, IScanProvider scanProvider)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        }

        public async Task<PersistStorageCommandResponse> Handle(PersistStorageCommandRequest request, CancellationToken cancellationToken)
        {
            bool isStorageAdded = await _storageProvider.AddStorage(request.Storage, cancellationToken).ConfigureAwait(false);
            if (!isStorageAdded)
            {
                return new PersistStorageCommandResponse
                {
                    Result = PersistStorageCommandResponse.ResultType.FailedToAddStorage,
                    ResponseKey = "REST_API_MSG_FAILED_TO_ADD_STORAGE_TO_DATABASE",
                    ResponseMessage = "Failed to add storage to database.",
                };
            }

            // Runs only after AddStorage has returned true, so the scan is built from the id of a
            // storage that was reported as added. An exception here escapes Handle after that add
            // has already happened.
            await _scanProvider.Add(Scan.CreateRealTimeScan(request.Storage.Id), cancellationToken).ConfigureAwait(false);

            return new PersistStorageCommandResponse
            {
                Result = PersistStorageCommandResponse.ResultType.Success
            };
        }
    }
}
