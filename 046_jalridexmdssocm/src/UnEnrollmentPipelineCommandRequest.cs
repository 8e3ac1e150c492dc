/*
 * Unenrollment request; when PrefetchedOcmInformation is set, the pipelines use it instead of
 * reading the repository.
 */
using MediatR;
using jalridex.mdss.database.common;

namespace jalridex.mdss.ocm;

public sealed class UnEnrollmentPipelineCommandRequest : IRequest<UnEnrollmentPipelineCommandResponse>
{
    public OcmInformation? PrefetchedOcmInformation { get; init; }
}
