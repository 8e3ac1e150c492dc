/*
 * Finds one MetaDefender Core server by id and converts it to a DTO, or returns null when no
 * server has that id. It loads every configured server and filters the list in memory. The id
 * comparison is ordinal, so it is case-sensitive.
 */
namespace jalridex.mdcs.api.gateway
{
    using jalridex.mdcs.data.layer;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Models = jalridex.mdcs.models;

    internal sealed class GetMetaDefenderCoreServerDtoQuery : IGetMetaDefenderCoreServerDtoQuery
    {
        #region Private members

        private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
        private readonly string _metaDefenderCoreId;

        #endregion

        #region Constructors

        public GetMetaDefenderCoreServerDtoQuery(IMetaDefenderCoreProvider metaDefenderCoreProvider, string metaDefenderCoreId)
        {
            _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
            _metaDefenderCoreId = metaDefenderCoreId ?? throw new ArgumentNullException(nameof(metaDefenderCoreId));
        }

        #endregion

        #region Public methods

        public async Task<MetaDefenderCoreDto> Execute(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The whole list is fetched and searched with FirstOrDefault. With duplicate ids, the
            // first server in the provider's order wins; an id differing only in letter case does
            // not match.
            Models.MetaDefenderCore metaDefenderCore = (await _metaDefenderCoreProvider.GetAll(cancellationToken).ConfigureAwait(false)).FirstOrDefault(m => string.Equals(m.Id, _metaDefenderCoreId, StringComparison.Ordinal));

            // Null signals that the id is unknown; callers must handle it rather than expect a
            // failure DTO.
            return metaDefenderCore != null ? MetaDefenderToMetaDefenderDtoConverter.Convert(metaDefenderCore) : null;
        }

        #endregion
    }
}
