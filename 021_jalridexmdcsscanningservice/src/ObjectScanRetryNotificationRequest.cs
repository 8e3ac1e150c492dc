/*
 * Carries a failed scan's data, its exception and the triggering event to the retry notification
 * handler.
 */
using MediatR;

namespace jalridex.mdcs.scanning.service;
public sealed class ObjectScanRetryNotificationRequest : INotification
{
    public required ScanningData ScanningData { get; init; }
    public required Exception Exception { get; init; }
    public required ObjectReadyForScanEvent ObjectReadyForScanEvent { get; init; }
}
