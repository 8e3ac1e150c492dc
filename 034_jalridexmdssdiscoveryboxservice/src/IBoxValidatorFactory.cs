using Box.V2.Models;
using jalridex.mdcs.box;

namespace jalridex.mdss.discovery.box.service;

internal interface IBoxValidatorFactory
{
    IBoxValidator CreateBoxValidator(BoxStorageMessage storageMessage);
}

internal interface IBoxValidator
{
    /// <summary>
    /// The users whose files the storage covers; the admin client stays the caller's.
    /// </summary>
    Task<IEnumerable<BoxUser>> GetUsers(IBoxClient adminClient, CancellationToken cancellationToken = default);
}
