namespace jalridex.mdcs.models
{
    internal sealed class AmazonS3FileOwner : FileOwner
    {
        /// <summary>
        /// Fixed owner id, so every file from an Amazon S3 source resolves to the same owner record
        /// instead of a real user.
        /// </summary>
        private const string AmazonOwnerId = "9190F2CE-2AC4-4CD0-83DC-DB01D35759A9";

        public AmazonS3FileOwner()
        {
            UserId = AmazonOwnerId;
        }
    }

    internal sealed class SmbFileOwner : FileOwner
    {
        /// <summary>
        /// Fixed owner id shared by every file from an SMB source; it differs from the S3 and Azure
        /// ids only in the last character.
        /// </summary>
        private const string SmbOwnerId = "9190F2CE-2AC4-4CD0-83DC-DB01D35759A8";

        public SmbFileOwner()
        {
            UserId = SmbOwnerId;
        }
    }

    internal sealed class AzureBlobFileOwner : FileOwner
    {
        /// <summary>
        /// Fixed owner id shared by every file from an Azure Blob source.
        /// </summary>
        private const string AzureBlobOwnerId = "9190F2CE-2AC4-4CD0-83DC-DB01D35759A7";

        public AzureBlobFileOwner()
        {
            UserId = AzureBlobOwnerId;
        }
    }

    /// <summary>
    /// <see cref="FileOwner"/> extension containing various helper methods
    /// </summary>
    public static class FileOwnerExtensions
    {
        /// <summary>
        /// Gets user prettified name. <remarks>To minimize the risk of collision, specified order should be kept: Email -> FullName -> UserName</remarks>
        /// </summary>
        /// <param name="fileOwner">Owner of the file</param>
        public static string GetNiceName(this FileOwner fileOwner)
        {
            if (!string.IsNullOrEmpty(fileOwner.EmailAddress))
            {
                return fileOwner.EmailAddress;
            }

            if (!string.IsNullOrEmpty(fileOwner.FullName))
            {
                return fileOwner.FullName;
            }

            // Falls back to UserId only when the email, full name and user name are all null or
            // empty, so the result can still be null or empty if UserId is too.
            if (string.IsNullOrEmpty(fileOwner.UserName))
            {
                return fileOwner.UserId;
            }

            return fileOwner.UserName;
        }
    }
}
