namespace jalridex.mdss.ocm;

/// <summary>
/// Marker interface so the CM10 unenrollment pipeline can be resolved separately from the outer dispatcher.
/// </summary>
public interface ICm10UnEnrollmentPipeline : IPipeline<UnEnrollmentPipelineCommandRequest, UnEnrollmentPipelineCommandResponse>
{
}
