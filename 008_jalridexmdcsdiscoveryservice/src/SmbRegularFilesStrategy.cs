/*
 * Lists every file that the SMB client's Discover returns and, through the batching base class,
 * turns each batch into a regular processor input.
 */
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.discovery.service;

internal sealed class SmbRegularFilesStrategy : SmbBatchFilesHandler, ISmbDiscoveryStrategy
{
    private readonly ISmbDiscoveryClient _smbDiscoveryClient;

    public SmbRegularFilesStrategy(ISmbDiscoveryClient smbDiscoveryClient, IStorageDiscoveryWorker storageDiscoveryWorker)
        : base(storageDiscoveryWorker)
    {
        _smbDiscoveryClient = smbDiscoveryClient ?? throw new ArgumentNullException(nameof(smbDiscoveryClient));
    }

    protected override IAsyncEnumerable<SmbFile> Discover(CancellationToken cancellationToken = default)
    {
        return _smbDiscoveryClient.Discover(cancellationToken);
    }

    /// <summary>
    /// The regular input makes SmbFilesProcessor store and publish each file without the real-time
    /// checks.
    /// </summary>
    protected override SmbProcessorInput CreateSmbProcessorInput(Scan scan, IEnumerable<SmbFile> batch, CancellationToken cancellationToken)
    {
        return new SmbRegularDiscoveryProcessorInput
        {
            Scan = scan,
            SmbFilesList = batch,
            CancellationToken = cancellationToken
        };
    }
}
