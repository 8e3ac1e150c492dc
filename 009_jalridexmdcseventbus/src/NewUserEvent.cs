/*
 * Carries one user account over the bus: the UserId, UserFullName, UserEmail and UserName strings,
 * two status flags, the ProcessedByUserId, and the registration and activation dates. Both
 * DateTime members are non-nullable, so an unset date serializes as DateTime.MinValue.
 */
using System;
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class NewUserEvent :  EventBusInternalMessage
{
    [DataMember(Name = "UserId")] public string UserId { get; set; }
    
    [DataMember(Name = "UserFullName")] public string UserFullName { get; set; }
    
    [DataMember(Name = "UserEmail")] public string UserEmail { get; set; }
    
    [DataMember(Name = "UserName")] public string UserName { get; set; }

    [DataMember(Name = "IsUserRequestProcessed")] public bool IsUserRequestProcessed { get; set; }

    [DataMember(Name = "IsUserAccountActivated")] public bool IsUserAccountActivated { get; set; }

    [DataMember(Name = "AccountRegistrationDate")]
    public DateTime AccountRegistrationDate { get; set; }

    [DataMember(Name = "ProcessedByUserId")] public string ProcessedByUserId { get; set;}
    
    [DataMember(Name = "AccountActivationDate")]
    public DateTime AccountActivationDate { get; set; }
}
