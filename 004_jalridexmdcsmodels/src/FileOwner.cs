/*
 * Base owner type with four identity fields, serialized polymorphically so MongoDB can restore
 * each storage-specific owner subclass.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    /// <summary>
    /// Lists the subclasses and marks this as the discriminator root, so stored documents keep type
    /// information and deserialize to the right subclass.
    /// </summary>
    [BsonKnownTypes(typeof(AmazonS3FileOwner), typeof(SmbFileOwner), typeof(AzureBlobFileOwner), typeof(UnknownOwner))]
    [BsonDiscriminator(RootClass = true)]
    public class FileOwner
    {
        public string UserId { get; set; }
        public string FullName { get; set; }
        public string UserName { get; set; }
        public string EmailAddress { get; set; }

        public static FileOwner AmazonFileOwner() => new AmazonS3FileOwner();
        public static FileOwner SmbFileOwner() => new SmbFileOwner();
        public static FileOwner AzureBlobFileOwner() => new AzureBlobFileOwner();
        /// <summary>
        /// A property rather than a method, but it still returns a new instance on every read.
        /// </summary>
        public static FileOwner UnknownOwner => new UnknownOwner();
        /// <summary>
        /// Overwrites all four fields in place from the argument; a null argument throws
        /// NullReferenceException.
        /// </summary>
        public void UpdateFileOwner(FileOwner fileOwner)
        {
            UserId = fileOwner.UserId;
            FullName = fileOwner.FullName;
            UserName = fileOwner.UserName;
            EmailAddress = fileOwner.EmailAddress;
        }
    }

    sealed class UnknownOwner: FileOwner
    {
        /// <summary>
        /// UnknownOwner sets only UserId to this constant and leaves the other fields null.
        /// </summary>
        private const string UnknownOwnerId = "00000000-0000-0000-0000-000000000000";
        public UnknownOwner()
        {
            this.UserId = UnknownOwnerId;
        }
    }
}
