/*
 * Creates the command that updates one security checklist item of a storage, handing it the
 * storage and security checklist providers.
 */
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway;

internal sealed class StorageCommandFactory : IStorageCommandFactory
{
    private readonly IStorageProvider _storageProvider;
    private readonly ISecurityChecklistProvider _securityChecklistProvider;

    public StorageCommandFactory(
        ISecurityChecklistProvider securityChecklistProvider,
        IStorageProvider storageProvider)
    {
        _securityChecklistProvider = securityChecklistProvider ?? throw new ArgumentNullException(nameof(securityChecklistProvider));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
    }

    public IUpdateSecurityChecklistItemCommand UpdateSecurityChecklistItemCommand(string storageId, UpdateSecurityChecklistItemParameters updateSecurityChecklistItemParameters)
    {
        // The method takes storageId first, but the command constructor takes it last, after the
        // parameters, so keep the order in mind when changing either signature.
        return new UpdateSecurityChecklistItemCommand(_storageProvider, _securityChecklistProvider, updateSecurityChecklistItemParameters, storageId);
    }
}
