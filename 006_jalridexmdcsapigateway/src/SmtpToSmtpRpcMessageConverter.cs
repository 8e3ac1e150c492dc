/*
 * Copies stored SMTP settings into the event-bus message type, field for field.
 */
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class SmtpToSmtpRpcMessageConverter
    {
        /// <summary>
        /// Generates a new SmtpRpcMessage object from a Smtp instance.
        /// </summary>
        /// <param name="smtp"></param>
        /// <returns>New SmtpRpcMessage object</returns>
        internal static SmtpRpcMessage ConvertToSmtpRpcMessage(Smtp smtp)
        {
            // All fields pass through unchanged, the password included, except SecureSocketOption,
            // which is sent as its integer enum value. A null smtp throws.
            return new SmtpRpcMessage
            {
                Host = smtp.Host,
                BaseUrl = smtp.BaseUrl,
                Domain = smtp.Domain,
                IgnoreCertWarnings = smtp.IgnoreCertWarnings,
                IsSmtpEnabled = smtp.IsSmtpEnabled,
                Password = smtp.Password,
                Port = smtp.Port,
                SecureSocketOption = (int)smtp.SecureSocketOption,
                SenderAddress = smtp.SenderAddress,
                SenderName = smtp.SenderName,
                Username = smtp.Username
            };
        }
    }
}
