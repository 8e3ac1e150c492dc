namespace jalridex.mdss.ocm;

/// <summary>
/// Marker interface so the CM10 enrollment pipeline can be resolved separately from the outer dispatcher.
/// </summary>
public interface ICm10EnrollmentPipeline : IPipeline<EnrollmentPipelineCommandRequest, EnrollmentPipelineCommandResponse>
{
}
