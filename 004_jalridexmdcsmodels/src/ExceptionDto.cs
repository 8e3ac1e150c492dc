/*
 * Data contract carrying an exception's message and its details as two serialized strings.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.models
{
    [DataContract]
    public sealed class ExceptionDto
    {
        [DataMember] public string ExceptionDetails { get; set; }
        [DataMember] public string ExceptionMessage { get; set; }
    }
}
