/*
 * Carries a user's identity, contact details and account state between services as one message.
 */
using System;
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus
{
    [DataContract]
    public sealed class NewUserEvent : EventBusInternalMessage
    {
        [DataMember(Name = nameof(UserId))]
        public string UserId { get; set; }

        [DataMember(Name = nameof(UserFullName))]
        public string UserFullName { get; set; }
        
        [DataMember(Name = nameof(UserEmail))]
        public string UserEmail { get; set; }
        
        [DataMember(Name = nameof(UserName))]
        public string UserName { get; set; }

        /// <summary>
        /// Both flags are false when a sender leaves them unset, so a receiver cannot tell unset
        /// from false.
        /// </summary>
        [DataMember(Name = nameof(IsUserRequestProcessed))]
        public bool IsUserRequestProcessed { get; set; }

        [DataMember(Name = nameof(IsUserAccountActivated))]
        public bool IsUserAccountActivated { get; set; }

        /// <summary>
        /// Both dates are non-nullable DateTime. An account with no activation still carries a
        /// value, DateTime.MinValue when unset, never null.
        /// </summary>
        [DataMember(Name = nameof(AccountRegistrationDate))]
        public DateTime AccountRegistrationDate { get; set; }

        [DataMember(Name = nameof(ProcessedByUserId))]
        public string ProcessedByUserId { get; set; }
        
        [DataMember(Name = nameof(AccountActivationDate))]
        public DateTime AccountActivationDate { get; set; }
    }
}
