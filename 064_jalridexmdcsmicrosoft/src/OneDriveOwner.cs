using System.Runtime.Serialization;
using jalridex.mdcs.models;
using Microsoft.Graph.Models;
using User = Microsoft.Graph.Models.User;

namespace jalridex.mdcs.microsoft;

/// <summary>
/// The user, group or site a drive belongs to, as it is stored on the files found in that drive.
/// </summary>
[DataContract]
public sealed class OneDriveOwner
{
    [DataMember] public string Id { get; set; }
    [DataMember] public string FullName { get; set; }
    [DataMember] public string UserName { get; set; }
    [DataMember] public string EmailAddress { get; set; }
    [DataMember] public DriveOwnerType OwnerType { get; set; }
}

/// <summary>
/// Owners from Graph entities; a null entity gives a null owner. Groups and sites have no
/// principal name, so their display name (groups) or name (sites) stands in for it, and a site's
/// web address stands in for the mail.
/// </summary>
public static class OneDriveOwnerExtensions
{
    public static OneDriveOwner? ToOneDriveOwner(this User? user) => user is null ? null : new OneDriveOwner
    {
        Id = user.Id, FullName = user.DisplayName, UserName = user.UserPrincipalName, EmailAddress = user.Mail, OwnerType = DriveOwnerType.User
    };

    public static OneDriveOwner? ToOneDriveOwner(this Group? group) => group is null ? null : new OneDriveOwner
    {
        Id = group.Id, FullName = group.DisplayName, UserName = group.DisplayName, EmailAddress = group.Mail, OwnerType = DriveOwnerType.Group
    };

    public static OneDriveOwner? ToOneDriveOwner(this Site? site) => site is null ? null : new OneDriveOwner
    {
        Id = site.Id, FullName = site.DisplayName, UserName = site.Name, EmailAddress = site.WebUrl, OwnerType = DriveOwnerType.Site
    };
}
