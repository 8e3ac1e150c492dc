using System.Runtime.Serialization;

using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    ///     Response returned and serialized from the request sent to <see cref="IGetSmtpConfigQueryPipeline.Handle" />.
    /// </summary>
    [DataContract]
    public sealed class GetSmtpConfigQueryResponse : RestResponse
    {
        /// <summary>
        /// Result is internal and not a data member, so only the fields marked DataMember are
        /// serialized.
        /// </summary>
        internal ResultType Result { get; init; }

        internal enum ResultType
        {
            Success,
            /// <summary>
            /// NotFound means no stored configuration was found for this query.
            /// </summary>
            NotFound
        }

        /// <summary>
        ///     The host of the SMTP server.
        /// </summary>
        /// <value>
        ///     A <see cref="string" /> which represents the host used for the SMTP configuration.
        /// </value>
        [DataMember]
        public string Host { get; set; }

        /// <summary>
        ///     The port of the SMTP server.
        /// </summary>
        /// <value>
        ///     A <see cref="Int32" /> which represents the port used for the SMTP configuration.
        /// </value>
        [DataMember]
        public int Port { get; set; }

        /// <summary>
        ///     The base URL of the MetaDefender Core.
        /// </summary>
        /// <value>
        ///     A <see cref="string" /> which represents the base URL of the Metadefender to be
        ///     sent in the emailed link.
        /// </value>
        [DataMember]
        public string BaseUrl { get; set; }

        /// <summary>
        ///     The e-mail address used as the sender address in the emailed link.
        /// </summary>
        /// <value>
        ///     A <see cref="string" /> which represents the sender e-mail address used in the emailed link.
        /// </value>
        [DataMember]
        public string SenderAddress { get; set; }

        /// <summary>
        ///     The display name used as the sender.
        /// </summary>
        /// <value>
        ///     A <see cref="string" /> which represents the sender alias/name used as the sender.
        /// </value>
        [DataMember]
        public string SenderName { get; set; }

        /// <summary>
        ///     The SMTP domain needed for SMTP authentication.
        /// </summary>
        /// <value>
        ///     The domain used for the SMTP authentication.
        /// </value>
        [DataMember]
        public string Domain { get; set; }

        /// <summary>
        ///     The SMTP username needed for SMTP authentication.
        /// </summary>
        /// <value>
        ///     A <see cref="string" /> which represents the username used for authentication with the SMTP server.
        ///     Field is soo be read empty
        /// </value>
        [DataMember]
        public string Username { get; set; }

        /// <summary>
        ///     The SMTP password needed for SMTP authentication.
        /// </summary>
        /// <value>
        ///     A <see cref="string" /> which represents the password used for authentication with the SMTP server.
        ///     Field is soo be read empty
        /// </value>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        ///     The secure socket option the SMTP server.
        /// </summary>
        /// <value>
        ///     A <see cref="SecureSocketOption" /> which represents the secure socket option used for the SMTP
        ///     configuration.
        /// </value>
        [DataMember]
        public SecureSocketOption SecureSocketOption { get; set; }

        /// <summary>
        ///     The certificate validation flag for the TLS connection
        /// </summary>
        /// <value>
        ///     A <see cref="Boolean"/> that determines if the certificate validation should be ignored
        /// </value>
        [DataMember]
        public bool IgnoreCertWarnings { get; set; }

        /// <summary>
        ///     If the SMTP configuration is enabled or not.
        /// </summary>
        /// <value>
        ///     A <see cref="Boolean" /> that determines if the SMTP configuration is enabled or not.
        /// </value>
        [DataMember]
        public bool IsSmtpEnabled { get; set; }
    }
}
