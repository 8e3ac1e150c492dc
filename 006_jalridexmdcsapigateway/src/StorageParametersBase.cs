/*
 * Serializable base for storage parameters. The setter normalizes Name on every assignment, so
 * reads always return the normalized form. It also carries a core pool id.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public abstract class StorageParametersBase : StringNormalizedParameters
    {
        private string _normalizedName;

        [DataMember]
        public string Name
        {
            get => _normalizedName;
            set => _normalizedName = StringNormalizedParameters.NormalizeParameterString(value);
        }

        [DataMember]
        public string CorePoolId { get; set; }
    }
}
