/*
 * Carries an account read query through MediatR. DbQueryType picks the branch in
 * AccountDbQueryCommandHandler, and for GetById, Content must hold a serialized
 * GetAccountByIdRequest.
 */
using MediatR;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class AccountDbQueryCommandRequest : IRequest<AccountDbQueryCommandResponse>
{
    // GET, GET ALL or GET COUNT
    public required DbQueryType DbQueryType { get; set; }

    // Accounts content
    public JsonElement? Content { get; set; }
    public string? Credentials { get; set; }
    public string? AccountId { get; set; }
}
