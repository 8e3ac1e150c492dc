/*
 * Delete-storage result with no members of its own. Result, key, message and parameters come from
 * HandlerResponse.
 */
using System;
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class DeleteStorageCommandResponse : HandlerResponse
{

}
