/*
 * Reply to a pre-processing request, with factories for the failure and success outcomes.
 */
using System;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

[Serializable]
public sealed class RemediationActionPreProcessRpcResponse : RpcResponse
{
    public PreProcessRemediationActionResult PreProcessResult { get; set; }


    /// <summary>
    /// Builds a reply with the given result type and pre-process result; the error part is
    /// constructed from the exception, which may be null.
    /// </summary>
    public static RemediationActionPreProcessRpcResponse CreateRemediationResponse(Exception exception, ResultType resultType, PreProcessRemediationResult preProcessResult)
     => new()
     {
         Result = resultType,
         PreProcessResult = new(new(exception), preProcessResult)
     };

    /// <summary>
    /// Success reply: an empty error, with Success for both the result type and the pre-process
    /// result.
    /// </summary>
    public static RemediationActionPreProcessRpcResponse CreateRemediationActionPreProcessRpcSuccessResponse()
    {
        return new()
        {
            Result = ResultType.Success,
            PreProcessResult = new(new(), PreProcessRemediationResult.Success)
        };
    }
}
