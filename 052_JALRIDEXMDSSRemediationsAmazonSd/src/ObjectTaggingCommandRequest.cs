/*
 * Request to tag one object. The storage, timestamp and object are required. The scan result is
 * stored without a null check and is read only for custom processing result tags. Account and
 * TaggingConfig are init properties, and the handler reads TaggingConfig.FileTags, so
 * TaggingConfig must be set before the request is sent.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class ObjectTaggingCommandRequest : IRequest<ObjectTaggingCommandResponse>
{
    public ObjectTaggingCommandRequest(StorageMessage storage, string timestamp, ObjectMessage objectMessage, ScanInstanceResultI scanResultCore)
    {
        Storage = storage ?? throw new ArgumentNullException(nameof(storage));
        Timestamp = timestamp ?? throw new ArgumentNullException(nameof(timestamp));
        ObjectMessage = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
        ScanResultCore = scanResultCore;
    }

    public StorageMessage Storage { get; }
    public string Timestamp { get; }
    public ObjectMessage ObjectMessage { get; }
    public ScanInstanceResultI ScanResultCore { get; }
    public AccountMessage Account { get; init; }
    public ObjectTaggingConfigMessage TaggingConfig { get; init; }
}
