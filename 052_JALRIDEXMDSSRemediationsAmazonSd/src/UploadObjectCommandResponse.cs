/*
 * Holds the outcome of an upload; each init-only property may be left null.
 */
using System;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class UploadObjectCommandResponse
{
	public UploadObjectResult UploadObjectResult { get; init; }

	public Exception Exception { get; init; }

	public RemediationResult RemediationResult { get; init; }
}
