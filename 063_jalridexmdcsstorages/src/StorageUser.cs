/*
 * A plain settable user record holding the id, full name, user name and email.
 */
namespace jalridex.mdcs.storages;

public sealed class StorageUser
{
    public string Id { get; set; }
    public string FullName { get; set; }
    public string UserName { get; set; }
    public string Email { get; set; }
}
