/*
 * Exception for a failure while testing one checklist item. ItemTitle records which item failed so
 * callers can attribute the error, and the two constructors differ only in whether an inner
 * exception is kept.
 */
using jalridex.mdcs.models;
using System;

namespace jalridex.mdcs.security.checklist.service
{
    /// <summary>
    /// Represents errors that occur during storage security checklist item handling.
    /// </summary>
    internal sealed class SecurityChecklistItemException : SecurityChecklistException
    {
        public SecurityChecklistItemTitle ItemTitle { get; }

        public SecurityChecklistItemException(SecurityChecklistItemTitle itemTitle, string message, Exception innerException) : base(message, innerException)
        {
            ItemTitle = itemTitle;
        }

        public SecurityChecklistItemException(SecurityChecklistItemTitle itemTitle, string message) : base(message)
        {
            ItemTitle = itemTitle;
        }
    }
}
