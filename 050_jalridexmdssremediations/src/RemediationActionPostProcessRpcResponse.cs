/*
 * Reply to a post-processing request, with factories for the failure and success outcomes.
 */
using System;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

[Serializable]
public sealed class RemediationActionPostProcessRpcResponse : RpcResponse
{
    public PostProcessRemediationActionResult PostProcessResult { get; set; }

    /// <summary>
    /// Builds a reply with the given result type and post-process result; the error part is
    /// constructed from the exception, which may be null.
    /// </summary>
    public static RemediationActionPostProcessRpcResponse CreateRemediationResponse(Exception exception, ResultType resultType, PostProcessRemediationResult postProcessResult)
     => new()
     {
         Result = resultType,
         PostProcessResult = new(new(exception), postProcessResult)
     };

    /// <summary>
    /// Success reply: an empty error, with Success for both the result type and the post-process
    /// result.
    /// </summary>
    public static RemediationActionPostProcessRpcResponse CreateRemediationActionPostProcessRpcSuccessResponse()
    {
        return new()
        {
            Result = ResultType.Success,
            PostProcessResult = new(new(), PostProcessRemediationResult.Success)
        };
    }
}
