/*
 * Real-time batch input that carries the chosen handling tag. It writes info messages about
 * skipped files only when the log aggregator's ShouldLog accepts the exact message text. Each
 * strategy passes the same aggregator to every batch, so that decision can span all batches of one
 * strategy instance.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.discovery.service;

internal sealed class SmbRtpDiscoveryProcessorInput : SmbProcessorInput
{
    internal override bool IsFromRealTime => true;
    private readonly ILogAggregator _smbLogAggregator;

    public SmbRtpDiscoveryProcessorInput(ILogAggregator smbLogAggregator)
    {
        _smbLogAggregator = smbLogAggregator ?? throw new ArgumentNullException(nameof(smbLogAggregator));
    }

    /// <summary>
    /// SmbFilesProcessor reads this tag to choose between the identity-checked path and the regular
    /// path.
    /// </summary>
    public SmbRtpProcessingHandlingStrategy SmbRtpProcessingHandlingStrategy { get; init; }

    internal void LogAlreadyProcessedFile(SmbFile smbFile)
    {
        var log = $"File {smbFile.GetLogInfo()} already processed";
        if (_smbLogAggregator.ShouldLog(log))
        {
            ServiceLogger.Log(LoggerName.Default, log, LogLevel.Info);
        }
    }

    internal void LogFileAddedBeforeRtpStarted(SmbFile smbFile, DateTime startDate)
    {
        var log = $"File {smbFile.GetLogInfo()} added before RTP start time {startDate}";
        if (_smbLogAggregator.ShouldLog(log))
        {
            ServiceLogger.Log(LoggerName.Default, log, LogLevel.Info);
        }
    }
}
