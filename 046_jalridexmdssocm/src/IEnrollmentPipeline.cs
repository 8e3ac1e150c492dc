namespace jalridex.mdss.ocm;

/// <summary>
/// Entry point for enrollment; it picks the console-specific pipeline.
/// </summary>
public interface IEnrollmentPipeline : IPipeline<EnrollmentPipelineCommandRequest, EnrollmentPipelineCommandResponse>
{
}
