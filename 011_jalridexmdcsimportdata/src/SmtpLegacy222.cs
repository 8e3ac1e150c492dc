using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// Mail server settings used to send notifications. The init accessors still let
    /// DataContractSerializer fill the values on import.
    /// </summary>
    [DataContract]
    public sealed class SmtpLegacy222
    {
        /// <summary>
        /// Identifier of the stored mail server record.
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// The address of the SMTP host used for sending out emails (e.g. smtp.gmail.com)
        /// </summary>
        [DataMember]
        public string Host { get; init; }
        
        /// <summary>
        /// The base URL for the MetaDefender Cloud instance, part of the email body
        /// </summary>
        [DataMember]
        public string BaseUrl { get; init; }
        
        /// <summary>
        /// The port number used to connect to the SMTP host (e.g. 587, 465, etc.)
        /// </summary>
        [DataMember]
        public int Port { get; init; }
        
        /// <summary>
        /// The email address from which the notifications will be sent
        /// </summary>
        [DataMember]
        public string SenderAddress { get; init; }
        
        /// <summary>
        /// The name displayed as the sender of the notifications
        /// </summary>
        [DataMember]
        public string SenderName { get; init; }
        
        /// <summary>
        ///  The domain name of the SMTP host, only if authentication is used
        /// </summary>
        [DataMember]
        public string Domain { get; init; }
        
        /// <summary>
        /// The username used to connect to the SMTP host, only if authentication is used
        /// </summary>
        [DataMember]
        public string Username { get; init; }
        
        /// <summary>
        /// The password used to connect to the SMTP host, only if authentication is used
        /// </summary>
        [DataMember]
        public string Password { get; init; }
        
        /// <summary>
        /// The options for establishing a secure connection to the SMTP host
        /// </summary>
        [DataMember]
        public SecureSocketOption SecureSocketOption { get; init; }
        
        /// <summary>
        /// Ignore (<b>true</b>) connection attempts made on unsecured ports or with expired security certificates,
        /// or fail (<b>false</b>) if such attempts are detected.
        /// </summary>
        [DataMember]
        public bool IgnoreCertWarnings { get; init; }
        
        /// <summary>
        /// Whether to send any email notifications or not
        /// </summary>
        [DataMember]
        public bool IsSmtpEnabled { get; init; }
    }
}
