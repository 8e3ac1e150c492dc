/*
 * Partial group update with an optional name and description, and no storage ids.
 */
using System;

namespace jalridex.mdss.storages;

[Serializable]
public class UpdateGroupInformation
{
    public string? Name { get; set; }
    public string? Description { get; set; }
}
