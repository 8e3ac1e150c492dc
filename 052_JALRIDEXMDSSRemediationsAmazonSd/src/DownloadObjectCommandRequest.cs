using MediatR;
using JALRIDEX.MDCS.Common;

namespace JALRIDEX.MDSS.Remediations.AmazonSdk.Service;

/// <summary>
/// Input for a download; all three arguments are required.
/// </summary>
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
