/*
 * Outcome of an add-account request. Account holds the new account on success, or the existing
 * account when the credentials clash.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class AddAccountCommandResponse : HandlerResponse
{
    public AccountDto? Account { get; init; }
}
