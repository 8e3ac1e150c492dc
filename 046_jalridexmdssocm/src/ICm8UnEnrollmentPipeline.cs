/*
 * Contract for the CM8 unenrollment pipeline; it adds no members beyond IPipeline.
 */
namespace jalridex.mdss.ocm;

public interface ICm8UnEnrollmentPipeline : IPipeline<UnEnrollmentPipelineCommandRequest, UnEnrollmentPipelineCommandResponse>
{
}
