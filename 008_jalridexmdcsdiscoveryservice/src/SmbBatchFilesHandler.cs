/*
 * Groups the files yielded by Discover into batches of 100 and hands each batch to the discovery
 * worker as an SmbProcessorInput built by the subclass. Handle starts the worker, enumerates,
 * queues the last partial batch and then awaits StopWork, in that order. The batch list is reused
 * and cleared after each batch is queued, so the queued input gets a copy of the list.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.discovery.service
{
    internal abstract class SmbBatchFilesHandler
    {
        private readonly IStorageDiscoveryWorker _storageDiscoveryWorker;

        protected SmbBatchFilesHandler(IStorageDiscoveryWorker storageDiscoveryWorker)
        {
            _storageDiscoveryWorker = storageDiscoveryWorker ?? throw new System.ArgumentNullException(nameof(storageDiscoveryWorker));
        }
        
        public async Task Handle(Scan scan, CancellationToken cancellationToken = default)
        {
            var batchSmbFiles = new List<SmbFile>();
            
            // The worker is started before enumeration begins, so batches can be queued as soon as
            // they are full.
            _storageDiscoveryWorker.Start(cancellationToken);
            
            await foreach (var smbFile in Discover(cancellationToken).ConfigureAwait(false))
            {
                batchSmbFiles.Add(smbFile);
                // The list is cleared once it is queued, so the count returns to 0 and this check
                // matches again at every hundredth file.
                if (batchSmbFiles.Count == 100)
                {
                    HandleBatchFiles(scan, batchSmbFiles, cancellationToken);
                }
            }

            // With 250 files, full batches go out at the 100th and 200th files and the remaining
            // 50 are queued here.
            HandleLastBatch(scan, batchSmbFiles, cancellationToken);

            // StopWork runs only after the last batch has been queued.
            await _storageDiscoveryWorker.StopWork().ConfigureAwait(false);
        }

        /// <summary>
        /// Handle discovered file enumeration.
        /// </summary>
        /// <returns>An IAsyncEnumerator through which SmbFiles can be returned</returns>
        // ReSharper disable once UnusedParameter.Local
        protected abstract IAsyncEnumerable<SmbFile> Discover(CancellationToken cancellationToken=default);

        private void LoadBatchOfFiles(Scan scan, IEnumerable<SmbFile> batchSmbFiles, CancellationToken cancellationToken)
        {
            // The copy lets HandleBatchFiles clear the shared list without emptying the batch that
            // was just queued.
            var tempFileList = new List<SmbFile>(batchSmbFiles);

            _storageDiscoveryWorker.EnqueueToWork(CreateSmbProcessorInput(scan, tempFileList, cancellationToken));
        }

        // ReSharper disable once UnusedParameter.Local
        private void HandleLastBatch(Scan scan, IList<SmbFile> batchSmbFiles, CancellationToken cancellationToken)
        {
            // When the file count is an exact multiple of 100, or zero, the list is empty here and
            // nothing more is queued.
            if (batchSmbFiles.Count == 0)
            {
                return;
            }
            HandleBatchFiles(scan, batchSmbFiles, cancellationToken);
        }

        private void HandleBatchFiles(Scan scan, IList<SmbFile> batchSmbFiles, CancellationToken cancellationToken)
        {
            LoadBatchOfFiles(scan, batchSmbFiles, cancellationToken);
            batchSmbFiles.Clear();
        }

        protected abstract SmbProcessorInput CreateSmbProcessorInput(Scan scan, IEnumerable<SmbFile> batch, CancellationToken cancellationToken);
    }
}
