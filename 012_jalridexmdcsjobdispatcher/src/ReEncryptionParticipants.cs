/*
 * Defines the string keys that name each participant in a re-encryption cycle, and gathers all ten
 * into one ordered list so code can work through every participant without naming each one.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Canonical participant-name keys for a ReEncryption cycle.
/// </summary>
internal static class ReEncryptionParticipants
{
    public const string Accounts = "Accounts";
    public const string ApiKeys = "ApiKeys";
    public const string Smtp = "Smtp";
    public const string RabbitMQHeaders = "RabbitMQHeaders";
    public const string Sso = "Sso";
    public const string License = "License";
    public const string Tokens = "Tokens";
    public const string AccountWorkflowSnapshots = "AccountWorkflowSnapshots";
    public const string AccountRemediations = "AccountRemediations";
    public const string WorkflowSnapshotRemediations = "WorkflowSnapshotRemediations";
    
    /// <summary>
    /// The list follows declaration order, and AsReadOnly stops callers from adding or removing
    /// entries through All; a new key constant must also be added here, or anything that iterates
    /// All will skip it.
    /// </summary>
    public static readonly IReadOnlyList<string> All = new List<string>
    {
        Accounts,
        ApiKeys,
        Smtp,
        RabbitMQHeaders,
        Sso,
        License,
        Tokens,
        AccountWorkflowSnapshots,
        AccountRemediations,
        WorkflowSnapshotRemediations,
    }.AsReadOnly();
}
