namespace jalridex.mdss.ocm;

/// <summary>
/// Marker interface so the CM8 enrollment pipeline can be resolved separately from the outer dispatcher.
/// </summary>
public interface ICm8EnrollmentPipeline : IPipeline<EnrollmentPipelineCommandRequest, EnrollmentPipelineCommandResponse>
{
}
