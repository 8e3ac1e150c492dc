/*
 * A serializable file-discovery record that extends FileDiscoveryDetails with the Box user and the
 * Box file as data members.
 */
using System.Runtime.Serialization;
using Box.V2.Models;
using jalridex.mdcs.models;

namespace jalridex.mdcs.box
{
    [DataContract]
    public sealed class BoxFileDiscoveryDetails : FileDiscoveryDetails
    {
        [DataMember]
        public BoxUser User { get; set; }

        [DataMember]
        public BoxFile BoxFile { get; set; }
    }
}
