/*
 * MediatR request carrying the storage to validate as a workflow destination, plus credentials.
 * The handler places the credentials in the content-enumeration event's account message.
 */
using System.Diagnostics.CodeAnalysis;

using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    public sealed class ValidateStorageAsWorkflowsDestinationCommandRequest : IRequest<ValidateStorageAsWorkflowsDestinationResponse>
    {
        public required NewStorage Storage { get; set; }
        public required string Credentials { get; set; }

    }
}
