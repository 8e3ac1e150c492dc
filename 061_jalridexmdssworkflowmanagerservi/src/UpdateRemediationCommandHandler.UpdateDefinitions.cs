/*
 * Builds a partial EF Core update for a remediation from a DTO whose nullable fields mark what
 * should change.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed partial class UpdateRemediationCommandHandler
{
    /// <summary>
    /// One set-property call per field the update carries; HasUpdate is false when it carries none.
    /// </summary>
    private static (bool HasUpdate, Expression<Func<SetPropertyCalls<Remediation>, SetPropertyCalls<Remediation>>> Definitions) GetUpdateDefinitions(UpdateRemediationDto remediation)
    {
        // Starts as an identity expression, so combining onto it yields just the added calls, and
        // with nothing added it stays a no-op.
        Expression<Func<SetPropertyCalls<Remediation>, SetPropertyCalls<Remediation>>> definitions = calls => calls;
        var hasUpdate = false;
        // The local helper captures both definitions and hasUpdate, so each call both chains the
        // update and records that one exists.
        void Add(Expression<Func<SetPropertyCalls<Remediation>, SetPropertyCalls<Remediation>>> update)
        {
            definitions = definitions.Combine(update);
            hasUpdate = true;
        }

        if (remediation.IsEnabled.HasValue) Add(calls => calls.SetProperty(r => r.IsEnabled, remediation.IsEnabled.Value));
        // Configuration is checked against null rather than HasValue, so a null configuration
        // can't be written through this path.
        if (remediation.Configuration != null) Add(calls => calls.SetProperty(r => r.Configuration, remediation.Configuration));
        if (remediation.Type.HasValue) Add(calls => calls.SetProperty(r => r.Type, remediation.Type.Value));
        if (remediation.HandlingType.HasValue) Add(calls => calls.SetProperty(r => r.HandlingType, remediation.HandlingType.Value));

        // HasUpdate false means the identity expression sets no column, so the caller can skip the
        // ExecuteUpdate.
        return (hasUpdate, definitions);
    }
}
