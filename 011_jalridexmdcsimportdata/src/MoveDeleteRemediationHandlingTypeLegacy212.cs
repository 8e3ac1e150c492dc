/*
 * DataContract enum offering Delete or Move, each marked as an EnumMember.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public enum MoveDeleteRemediationHandlingTypeLegacy212
    {
        [EnumMember]
        Delete,
        [EnumMember]
        Move
    }
}
