/*
 * Carries a batch of SMB files to the processor; the regular variant sends every file down the
 * regular path.
 */
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.discovery.service;

internal abstract class SmbProcessorInput : ProcessorInput
{
    public IEnumerable<SmbFile> SmbFilesList { get; init; }
}

internal sealed class SmbRegularDiscoveryProcessorInput : SmbProcessorInput
{
    internal override bool IsFromRealTime => false;
}
