/*
 * Builds a response of any RpcResponse subtype with only the result, key and message set, so
 * subtype payload properties keep their defaults; the new() constraint needs a parameterless
 * constructor.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Static Constant Helpers")]
internal static class RpcResponsesStoragesHelper
{
    public static T CreateErrorResponse<T>(RpcResponse.ResultType result, string responseKey, string responseMessage)
        where T : RpcResponse, new()
        => new()
        {
            Result = result,
            ResponseKey = responseKey,
            ResponseMessage = responseMessage,
        };
}
