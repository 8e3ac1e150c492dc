/*
 * Input for enumerating an account's sources: the id of the account to load and a JSON element
 * that the handler forwards unchanged inside the RPC event.
 */
using MediatR;
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace jalridex.mdss.storages.service;

[SuppressMessage("Major Code Smell", "S1133:Deprecated code should be removed", Justification = "We do not have unit tests for Requests")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
public sealed class EnumerateAccountSourcesCommandRequest : IRequest<EnumerateAccountSourcesCommandResponse>
{
    public required string AccountId { get; set; }
    public required JsonElement Content { get; set; }
}
