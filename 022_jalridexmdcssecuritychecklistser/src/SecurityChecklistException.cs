using System;

namespace jalridex.mdcs.security.checklist.service
{
    /// <summary>
    /// <para>Represents an error that occurs while processing a security checklist.</para>
    /// </summary>
    internal class SecurityChecklistException : Exception
    {
        /// <summary>
        /// <para>Initializes a new instance of the <see cref="SecurityChecklistException"/> class</para>
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The inner exception.</param>
        internal SecurityChecklistException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// <para>Initializes a new instance of the <see cref="SecurityChecklistException"/> class</para>
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        internal SecurityChecklistException(string message) : base(message) { }
    }
}
