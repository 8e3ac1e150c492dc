/*
 * Enrollment request body. DeploymentId, RegCode, Version and Hostname must be set; InstanceId,
 * GroupId and ExtraInfo default to empty, and ActionBy defaults to "admin".
 */
namespace jalridex.mdss.ocm;

public sealed class Cm10EnrollRequest
{
    public required string DeploymentId { get; init; }

    public required string RegCode { get; init; }

    public required string Version { get; init; }

    public string InstanceId { get; init; } = string.Empty;

    public required string Hostname { get; init; }

    public string GroupId { get; init; } = string.Empty;

    public string ExtraInfo { get; init; } = string.Empty;

    public string ActionBy { get; init; } = "admin";
}
