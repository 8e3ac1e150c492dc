/*
 * Input for encryption: the object message used in the failure text, the path of the existing temp
 * file that receives the ciphertext, and the plaintext stream. The constructor requires all three
 * to be non-null.
 */
using MediatR;

namespace jalridex.mdss.remediations.box.service
{
    internal sealed class EncryptObjectCommandRequest : IRequest<EncryptObjectCommandResponse>
    {
        public EncryptObjectCommandRequest(ObjectMessage objectMessage, string tempObjectPath, Stream objectStream)
        {
            ObjectMessage = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
            TempObjectPath = tempObjectPath ?? throw new ArgumentNullException(nameof(tempObjectPath));
            ObjectStream = objectStream ?? throw new ArgumentNullException(nameof(objectStream));
        }
        
        public ObjectMessage ObjectMessage { get; }
        public string TempObjectPath { get; }
        public Stream ObjectStream { get; }
    }
}
