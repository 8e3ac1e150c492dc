/*
 * Mutable holder that bundles the Storage, Scan, File and MetaDefenderCore records that
 * post-action helpers read.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.post.actions.service;

internal sealed class PostActionData
{
    public Storage Storage { get; set; }
    public Scan Scan { get; set; }
    public models.File File { get; set; }
    public MetaDefenderCore MetaDefenderCore { get; set; }
}
