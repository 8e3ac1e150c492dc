/*
 * User reference with an id and a full name; the constructor throws ArgumentNullException if
 * either is null, but the setters don't check.
 */
using System;

namespace jalridex.mdss.storages;

[Serializable]
public class StorageUser
{
    public StorageUser(string id, string fullName)
    {
        Id = id ?? throw new ArgumentNullException(nameof(id));
        FullName = fullName ?? throw new ArgumentNullException(nameof(fullName));
    }

    public string Id {  get; set; } 
    public string FullName { get; set; }
}
