/*
 * Adds an ErrorMessage string to the FileEvent fields and stays unsealed so other messages can
 * extend it.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public class ErrorEvent : FileEvent
    {
        [DataMember(Name = "ErrorMessage")] public string ErrorMessage { get; set; }
    }
}
