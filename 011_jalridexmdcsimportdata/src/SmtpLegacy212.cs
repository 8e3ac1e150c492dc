/*
 * Carries the SMTP settings of a Legacy212 config. The V212 name map pairs the old
 * jalridex.mdcs.models.Smtp type name with this class. CreateSmtp copies it into SmtpLegacy213 and
 * turns EnableSsl into SecureSocketOption StartTls or None.
 */
using Newtonsoft.Json;
using jalridex.mdcs.models;
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [JsonConverter(typeof(WithTypeJsonConverter<SmtpLegacy212>))]
    [DataContract]
    public sealed class SmtpLegacy212
    {
        [DataMember] public string Id { get; set; }

        [DataMember] public string Host { get; set; }

        [DataMember] public string BaseUrl { get; set; }

        [DataMember] public int Port { get; set; }

        [DataMember] public string SenderAddress { get; set; }

        [DataMember] public string SenderName { get; set; }

        [DataMember] public string Domain { get; set; }

        [DataMember] public string Username { get; set; }

        [DataMember] public string Password { get; set; }

        [DataMember] public bool EnableSsl { get; set; }

        [DataMember] public bool IgnoreCertWarnings { get; set; }

        [DataMember] public bool IsSmtpEnabled { get; set; }
    }
}
