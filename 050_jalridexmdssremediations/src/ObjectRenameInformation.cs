using System;

namespace jalridex.mdss.remediations
{
    /// <summary>
    /// Represents the base class for information required to rename an object.
    /// </summary>
    public abstract class ObjectRenameInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectRenameInformation"/> class.
        /// </summary>
        /// <param name="oldObjectName">The old name of the object.</param>
        /// <param name="newObjectName">The new name of the object.</param>
        protected ObjectRenameInformation(string oldObjectName, string newObjectName)
        {
            // Both names are required; an empty string is still accepted because only null is
            // rejected.
            OldObjectName = oldObjectName ?? throw new ArgumentNullException(nameof(oldObjectName));
            NewObjectName = newObjectName ?? throw new ArgumentNullException(nameof(newObjectName));
        }

        /// <summary>
        /// Gets the old name of the object.
        /// </summary>
        public string OldObjectName { get; }

        /// <summary>
        /// Gets the new name of the object.
        /// </summary>
        public string NewObjectName { get; }
    }
}
