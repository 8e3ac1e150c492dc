/*
 * Immutable request carrying what a download needs: the source storage, whose Id is passed on, the
 * object, whose Name is passed on, and the prepared download information. Each is required, and a
 * null throws ArgumentNullException.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class DownloadObjectCommandRequest : IRequest<DownloadObjectCommandResponse>
{
    public DownloadObjectCommandRequest(StorageMessage storage, ObjectMessage objectMessage, DownloadObjectInformation downloadObjectInformation)
    {
        Storage = storage ?? throw new ArgumentNullException(nameof(storage));
        ObjectMessage = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
        DownloadObjectInformation = downloadObjectInformation ?? throw new ArgumentNullException(nameof(downloadObjectInformation));
    }

    public StorageMessage Storage { get; }
    public ObjectMessage ObjectMessage { get; }
    public DownloadObjectInformation DownloadObjectInformation { get; }
}
