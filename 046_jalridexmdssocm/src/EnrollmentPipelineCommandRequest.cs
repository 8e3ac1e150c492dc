/*
 * MediatR enrollment request; RegCode, ServerApi and MdssVersion must all be set in the
 * initializer.
 */
using MediatR;

namespace jalridex.mdss.ocm;

public sealed class EnrollmentPipelineCommandRequest : IRequest<EnrollmentPipelineCommandResponse>
{
    public required string RegCode { get; init; }

    public required string ServerApi { get; init; }

    public required string MdssVersion { get; init; }
}
