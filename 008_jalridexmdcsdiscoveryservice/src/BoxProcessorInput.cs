/*
 * Carries one crawled batch for the items processor: the scanning Box user and the items found.
 * Two variants set IsFromRealTime and differ in how they log skipped items. The regular variant
 * logs every message directly. The real-time variant logs a message only when its log aggregator's
 * ShouldLog accepts that exact text, and adds messages for files already processed and files
 * modified before real-time processing started.
 */
using Box.V2.Models;
using jalridex.mdcs.box;
using ServiceLogger = jalridex.mdcs.common.ServiceLogger;

namespace jalridex.mdcs.discovery.service;

internal abstract class BoxProcessorInput : ProcessorInput
{
    public BoxUser BoxUser { get; init; }

    /// <summary>
    /// May hold files, folders and web links; BoxItemsProcessor filters them.
    /// </summary>
    public IList<BoxItem> BoxItemList { get; init; }

    internal abstract void LogNotOwnedFile(BoxItem boxItem);
    
    internal abstract void LogNotProcessedWebLink(BoxItem boxItem);

    protected static string GetMessageForWebLink(BoxItem boxItem)
        => $"Web link ({boxItem.GetFullPath()}) discovered, but will not be processed.";

    /// <summary>
    /// A null OwnedBy leaves the owner name empty in the message.
    /// </summary>
    protected static string GetMessageForNotOwnedFile(BoxItem boxItem)
        => $"File ({boxItem.GetFullPath()}, {boxItem.Size}), owned by {boxItem.OwnedBy?.Name}, " +
           $"will not be processed.";
}

internal sealed class BoxRegularDiscoveryProcessorInput : BoxProcessorInput
{
    /// <summary>
    /// False routes BoxItemsProcessor to the regular path, which skips the start-date and cooldown
    /// checks.
    /// </summary>
    internal override bool IsFromRealTime { get; } = false;

    internal override void LogNotOwnedFile(BoxItem boxItem)
        => ServiceLogger.Log(LoggerName.Discovery, GetMessageForNotOwnedFile(boxItem));

    internal override void LogNotProcessedWebLink(BoxItem boxItem)
        => ServiceLogger.Log(LoggerName.Discovery, GetMessageForWebLink(boxItem));
}

internal sealed class BoxRtpDiscoveryProcessorInput : BoxProcessorInput
{
    private readonly ILogAggregator _boxLogAggregator;

    public BoxRtpDiscoveryProcessorInput(ILogAggregator boxLogAggregator)
    {
        _boxLogAggregator = boxLogAggregator ?? throw new ArgumentNullException(nameof(boxLogAggregator));
    }
    
    internal override void LogNotProcessedWebLink(BoxItem boxItem)
    {
        var message = GetMessageForWebLink(boxItem);
        // The decision rests entirely on the message text, so items producing identical text share
        // one decision.
        if (_boxLogAggregator.ShouldLog(message))
        {
            ServiceLogger.Log(LoggerName.Discovery, message);
        }
    }
    
    /// <summary>
    /// True sends items through the start-date, cooldown and identity checks and makes the
    /// processor cast the input to this type.
    /// </summary>
    internal override bool IsFromRealTime { get; } = true;
    
    
    internal override void LogNotOwnedFile(BoxItem boxItem)
    {
        var message = GetMessageForNotOwnedFile(boxItem);
        if (_boxLogAggregator.ShouldLog(message))
        {
            ServiceLogger.Log(LoggerName.Discovery, message);
        }
    }

    internal void LogAlreadyProcessedFiles(BoxItem boxItem)
    {
        //we must save the size also to make sure we don't log things that would not produce an exception and we would log 100 times during RTP
        var message =
            $"File ({boxItem.GetFullPath()}, {boxItem.Size}) already processed";
        if (_boxLogAggregator.ShouldLog(message))
        {
            ServiceLogger.Log(LoggerName.Discovery, message);
        }
    }

    internal void LogNotProcessedFile(BoxItem boxItem, DateTime startDate)
    {
        //we must save the size also to make sure we don't log things that would not produce an exception and we would log 100 times during RTP
        var message = $"File ({boxItem.GetFullPath()}, {boxItem.Size}) was added before " + $"Real Time Processing started on {startDate}";
        if (_boxLogAggregator.ShouldLog(message))
        {
            ServiceLogger.Log(LoggerName.Discovery,
                message);
        }
    }
}
