/*
 * Outcome of a group delete, carried entirely by the result, key and message fields inherited from
 * HandlerResponse.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class DeleteGroupCommandResponse : HandlerResponse;
