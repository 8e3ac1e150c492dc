/*
 * Import outcome, carried by the inherited HandlerResponse fields; no extra data is returned.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using MediatR;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class ImportGroupCommandResponse : HandlerResponse;
