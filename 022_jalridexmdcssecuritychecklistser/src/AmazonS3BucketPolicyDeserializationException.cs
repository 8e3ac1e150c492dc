using System;

namespace jalridex.mdcs.security.checklist.service
{
    /// <summary>
    /// <para>Represents an error that signals a failure when deserializing AWS S3 bucket policy.</para>
    /// </summary>
    /// <seealso cref="Exception" />
    internal sealed class AmazonS3BucketPolicyDeserializationException : Exception
    {
        /// <summary>
        /// <para> Initializes a new instance of the <see cref="AmazonS3BucketPolicyDeserializationException" /> class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.</para>
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference
        /// (Nothing in Visual Basic) if no inner exception is specified.</param>
        internal AmazonS3BucketPolicyDeserializationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
