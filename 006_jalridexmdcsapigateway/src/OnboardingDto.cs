/*
 * Reports onboarding progress as three configuration flags plus one flag for whether onboarding
 * has been marked done.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.common;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class OnboardingDto
    {
        [DataMember]
        public bool HasUserConfigured { get; set; }

        [DataMember]
        public bool HasStorageConfigured { get; set; }

        [DataMember]
        public bool HasMetadefenderCoreConfigured { get; set; }
        
        [DataMember]
        public bool IsOnboardingDone { get; set; }
    }
}
