/*
 * Declares a single lookup that fetches object information for a file from a given storage and
 * account.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;
internal interface IObjectInformationRetriever
{
    Task<GetObjectInformationResponse> Retrieve(NewStorage storageDto, AccountDto accountDto, FileBaseDto objectFile, CancellationToken cancellation = default);
}
