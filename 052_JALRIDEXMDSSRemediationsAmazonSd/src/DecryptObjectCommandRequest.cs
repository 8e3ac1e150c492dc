/*
 * Immutable MediatR request that names the encrypted source stream, the temp file path to decrypt
 * into, and the object whose log info is used in error messages. A null for any argument throws
 * ArgumentNullException.
 */
using MediatR;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class DecryptObjectCommandRequest : IRequest<DecryptObjectCommandResponse>
{
    public DecryptObjectCommandRequest(ObjectMessage objectMessage, string tempObjectPath, Stream objectStream)
    {
        ObjectMessage = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
        TempObjectPath = tempObjectPath ?? throw new ArgumentNullException(nameof(tempObjectPath));
        ObjectStream = objectStream ?? throw new ArgumentNullException(nameof(objectStream));
    }

    public ObjectMessage ObjectMessage { get; }
    public string TempObjectPath { get; }
    public Stream ObjectStream { get; }
}
