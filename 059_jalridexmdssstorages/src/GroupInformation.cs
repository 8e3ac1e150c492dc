/*
 * Group payload with a required name, a required description and the ids of the group's storages.
 */
using System;
using System.Collections.Generic;

namespace jalridex.mdss.storages;

[Serializable]
public class GroupInformation
{
    public required string Name { get; set; }
    public required string Description { get; set; }
    public required IEnumerable<string> StorageIds { get; set; }
}
