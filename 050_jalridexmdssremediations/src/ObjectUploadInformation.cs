using System;
using System.IO;

namespace jalridex.mdss.remediations
{
    /// <summary>
    /// Represents the base class for information required to upload an object.
    /// </summary>
    public abstract class ObjectUploadInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectUploadInformation"/> class.
        /// </summary>
        /// <param name="storage">The storage information.</param>
        /// <param name="accountMessage">The account information.</param>
        /// <param name="uploadStream">The stream containing the data to be uploaded.</param>
        protected ObjectUploadInformation(StorageMessage storage, AccountMessage accountMessage, Stream uploadStream)
        {
            // Null checks run in the order storage, stream, account, so when several are null the
            // exception names storage first.
            Storage = storage ?? throw new ArgumentNullException(nameof(storage));
            UploadStream = uploadStream ?? throw new ArgumentNullException(nameof(uploadStream));
            Account = accountMessage ?? throw new ArgumentNullException(nameof(accountMessage));
        }

        /// <summary>
        /// Gets the account information.
        /// </summary>
        public AccountMessage Account { get; }

        /// <summary>
        /// Gets the storage information.
        /// </summary>
        public StorageMessage Storage { get; }

        /// <summary>
        /// Gets the stream containing the data to be uploaded.
        /// </summary>
        public Stream UploadStream { get; }
    }
}
