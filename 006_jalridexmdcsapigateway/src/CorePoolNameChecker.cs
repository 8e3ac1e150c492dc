/*
 * Reports whether a core pool name is already taken. It loads every stored pool from the provider
 * and compares each name with the given one.
 */
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway;

/// <inheritdoc />
public sealed class CorePoolNameChecker : ICorePoolNameChecker
{
    private readonly ICorePoolProvider _corePoolProvider;

    public CorePoolNameChecker(ICorePoolProvider corePoolProvider)
    {
        _corePoolProvider = corePoolProvider ?? throw new ArgumentNullException(nameof(corePoolProvider));
    }

    /// <inheritdoc />
    public async Task<bool> DoesCorePoolWithSameNameExist(string name, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var cps = await _corePoolProvider
            .GetAll(cancellationToken)
            .ConfigureAwait(false);

        // The ordinal comparison is exact and case-sensitive, so "Pool" and "pool" count as
        // different names; an empty pool list gives false.
        return cps.Any(e => string.Equals(e.Name, name, StringComparison.Ordinal));
    }
}
