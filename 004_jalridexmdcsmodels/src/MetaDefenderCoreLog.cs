/*
 * Creates the settings audit entry for adding, updating or removing a core server in a core pool.
 * CreateLog sets Info for Success or Unchanged and Error otherwise, and picks the log type from
 * the action. GetDetails then assembles a sentence from small helpers for the server address,
 * workflow rule, verb tense, preposition and failure reason. Every helper keyed on the action
 * throws for any action other than Add, Update and Delete.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    [BsonIgnoreExtraElements]
    public sealed class MetaDefenderCoreLog : AuditLog
    {
        /// <summary>
        /// The initializer assigns LogType before Details, so an unknown action throws in
        /// GetLogTypeBasedOnAction before any text is built.
        /// </summary>
        public static MetaDefenderCoreLog CreateLog(MetaDefenderCore metaDefenderCore, CorePool corePool, MetaDefenderLogAction action, User user, MetaDefenderLogResult result)
        {
            return new MetaDefenderCoreLog
            {
                UserId = user.Id,
                UserName = user.UserName,
                Category = CategoryType.Settings,
                LogAuditLogLevel = result == MetaDefenderLogResult.Success || result == MetaDefenderLogResult.Unchanged ? AuditLogLevel.Info : AuditLogLevel.Error,
                LogType = GetLogTypeBasedOnAction(action),
                TimeStamp = DateTime.UtcNow,
                Details = GetDetails(metaDefenderCore, corePool, action, user, result)
            };
        }

        /// <summary>
        /// Every branch but MetaDefenderCoreNotFound names the pool or formats the server; a server
        /// added before any pool existed has none, and the pool's name is then left empty.
        /// </summary>
        private static string GetDetails(MetaDefenderCore metaDefenderCore, CorePool corePool, MetaDefenderLogAction action, User user, MetaDefenderLogResult result)
        {
            // The catch-all branch passes the server to GetFailureReasonText so that
            // MetaDefenderRuleNotFound can name the rule. Example: Delete with ServerIsInUse reads
            // "... was unable to remove ... server <address> from ... Pool "<name>" because the
            // server is in use.".
            return result switch
            {
                MetaDefenderLogResult.Success => $"MetaDefender Core server {GetMetaDefenderServerDetails(metaDefenderCore)} was {GetActionTextPastTense(action)} by {user.GetNiceName()} {GetActionPreposition(action)} MetaDefender Core Pool \"{corePool?.Name}\".",
                MetaDefenderLogResult.Unchanged => $"User {user.GetNiceName()} attempted to change the settings for Metadefender Core server {GetMetaDefenderServerDetails(metaDefenderCore)} from MetaDefender Core Pool \"{corePool?.Name}\", " +
                                                   $"but the configuration is identical with the one saved in the database.",
                MetaDefenderLogResult.MetaDefenderCoreNotFound => $"User {user.GetNiceName()} was unable to {GetActionTextPresentTense(action)} a MetaDefender Core server because {GetFailureReasonText(result)}.",
                MetaDefenderLogResult.CorePoolNotFound => $"User {user.GetNiceName()} was unable to {GetActionTextPresentTense(action)} MetaDefender Core server {GetMetaDefenderServerDetails(metaDefenderCore)} because {GetFailureReasonText(result)}.",
                _ => $"User {user.GetNiceName()} was unable to {GetActionTextPresentTense(action)} MetaDefender Core server {GetMetaDefenderServerDetails(metaDefenderCore)} {GetActionPreposition(action)} MetaDefender Core Pool \"{corePool?.Name}\" " +
                     $"because {GetFailureReasonText(result, metaDefenderCore)}.",
            };

        }

        private static string GetMetaDefenderServerDetails(MetaDefenderCore metaDefenderCore)
        {
            // A non-blank Ip wins over Url, and a null server leaves the address empty. Example:
            // blank Ip, Url "host" and rule "r1" give "host (workflow rule: r1)".
            var metaDefenderCoreDetails = string.IsNullOrWhiteSpace(metaDefenderCore?.Ip)
                ? $"{metaDefenderCore?.Url}"
                : $"{metaDefenderCore?.Ip}";

            return $"{metaDefenderCoreDetails}{GetWorkflowRuleDetails(metaDefenderCore?.WorkflowRule)}";
        }

        private static string GetWorkflowRuleDetails(string metaDefenderCoreRule)
        {
            // A null or blank rule adds nothing, so the address is shown alone.
            if (!string.IsNullOrWhiteSpace(metaDefenderCoreRule))
            {
                return $" (workflow rule: {metaDefenderCoreRule})";
            }
            
            return string.Empty;
        }

        /// <summary>
        /// metaDefenderCore is read only for MetaDefenderRuleNotFound. It defaults to null because
        /// the MetaDefenderCoreNotFound and CorePoolNotFound branches call without it. Any result
        /// not listed, Success and Unchanged included, throws ArgumentOutOfRangeException, so a new
        /// failure member needs a case here.
        /// </summary>
        private static string GetFailureReasonText(MetaDefenderLogResult failureReason,MetaDefenderCore metaDefenderCore = null)
        {
            return failureReason switch
            {
                MetaDefenderLogResult.DuplicateCore => "an instance with the same address already exists",
                MetaDefenderLogResult.SettingsInvalid => "the settings are invalid",
                MetaDefenderLogResult.MetaDefenderRuleNotFound => $"the MetaDefender Core rule {metaDefenderCore?.WorkflowRule} was not found",
                MetaDefenderLogResult.MetaDefenderCoreError => "of unexpected error",
                MetaDefenderLogResult.MetaDefenderCoreNotFound => "the instance is not found",
                MetaDefenderLogResult.ServerIsInUse => "the server is in use",
                MetaDefenderLogResult.CorePoolNotFound => "the associated MetaDefender Core pool is not found",
                MetaDefenderLogResult.LastMdCoreFromPool => "it is the last one from the associated MetaDefender Core pool",
                _ => throw new ArgumentOutOfRangeException(nameof(failureReason),failureReason, null),
            };
        }

        private static LogType GetLogTypeBasedOnAction(MetaDefenderLogAction action)
        {
            // Add, Update and Delete map to the Add, Update and Remove log types, and the three
            // wording helpers below mirror these same cases.
            return action switch
            {
                MetaDefenderLogAction.Add => LogType.MetaDefenderCoreAdd,
                MetaDefenderLogAction.Update => LogType.MetaDefenderCoreUpdate,
                MetaDefenderLogAction.Delete => LogType.MetaDefenderCoreRemove,
                _ => throw new ArgumentOutOfRangeException(nameof(action))
            };
        }

        /// <summary>
        /// Gives the verb for the failure sentences, e.g. "was unable to remove"; the past-tense
        /// helper serves the Success sentence.
        /// </summary>
        private static string GetActionTextPresentTense(MetaDefenderLogAction action)
        {
            return action switch
            {
                MetaDefenderLogAction.Add => "add",
                MetaDefenderLogAction.Update => "update",
                MetaDefenderLogAction.Delete => "remove",
                _ => throw new ArgumentOutOfRangeException(nameof(action))
            };
        }

        private static string GetActionTextPastTense(MetaDefenderLogAction action)
        {
            return action switch
            {
                MetaDefenderLogAction.Add => "added",
                MetaDefenderLogAction.Update => "updated",
                MetaDefenderLogAction.Delete => "removed",
                _ => throw new ArgumentOutOfRangeException(nameof(action))
            };
        }

        private static string GetActionPreposition(MetaDefenderLogAction action)
        {
            // Pairs with the verb so the sentence reads with the pool name: added to, updated in,
            // removed from a pool.
            return action switch
            {
                MetaDefenderLogAction.Add => "to",
                MetaDefenderLogAction.Update => "in",
                MetaDefenderLogAction.Delete => "from",
                _ => throw new ArgumentOutOfRangeException(nameof(action))
            };
        }
    }
}
