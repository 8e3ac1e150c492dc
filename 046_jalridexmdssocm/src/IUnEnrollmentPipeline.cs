namespace jalridex.mdss.ocm;

/// <summary>
/// Entry point for unenrollment; it picks the console-specific pipeline.
/// </summary>
public interface IUnEnrollmentPipeline : IPipeline<UnEnrollmentPipelineCommandRequest, UnEnrollmentPipelineCommandResponse>
{
}
