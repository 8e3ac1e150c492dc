/// <summary>
/// The licensing requests carry the acting user as sent by the callers (the event bus UserInfo).
/// </summary>
public sealed partial class UserInfoMessage
{
    public static implicit operator UserInfoMessage(jalridex.mdss.eventbus.common.UserInfo userInfo) =>
        userInfo == null ? null : new UserInfoMessage { UserId = userInfo.UserId ?? string.Empty, UserName = userInfo.UserName ?? string.Empty };
}
