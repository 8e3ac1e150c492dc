using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Event class for database queries on accounts
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
public class AccountDbQueryEvent : EventBusInternalMessage
{
    /// <summary>
    /// The type of database query to perform
    /// </summary>
    public required DbQueryType DbQueryType { get; set; }

    /// <summary>
    /// Raw JSON payload whose shape depends on DbQueryType. Null when the query takes no input; the
    /// handler deserializes it to the expected type.
    /// </summary>
    public JsonElement? Content { get; set; }
}
