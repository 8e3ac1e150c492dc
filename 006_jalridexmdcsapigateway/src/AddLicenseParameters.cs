/*
 * Request body for adding a license: the activation key and the license content, both serialized
 * as strings.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class AddLicenseParameters
    {
        #region Properties
        [DataMember]
        public string ActivationKey { get; set; }

        [DataMember]
        public string LicenseContent { get; set; }
        #endregion
    }
}
