/*
 * Empty request: generation takes no input, and the type only selects the generate handler.
 */
using MediatR;
using System.Runtime.Serialization;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class GenerateApiKeyCommandRequest : IRequest<GenerateApiKeyCommandResponse>
    {
    }
}
