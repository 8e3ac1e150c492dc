/*
 * Enrollment reply with an agent token, an instance id and an assigned group, all optional.
 */
namespace jalridex.mdss.ocm;

public sealed class Cm10EnrollResponse
{
    public string? AgentToken { get; init; }

    public string? InstanceId { get; init; }

    public string? AssignedGroup { get; init; }
}
