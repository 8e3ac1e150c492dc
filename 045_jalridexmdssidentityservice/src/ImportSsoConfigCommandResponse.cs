/*
 * Reports an import's outcome. NotFound, implicitly 1, means no stored configuration existed to
 * replace.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

#region ImportSsoConfigCommand

public sealed class ImportSsoConfigCommandResponse: HandlerResponse
{
    public enum ImportSsoConfigResult
    {
        Success = 0,
        
        NotFound
    }

    public ImportSsoConfigResult SsoConfigResult { get; init; }
}
#endregion
