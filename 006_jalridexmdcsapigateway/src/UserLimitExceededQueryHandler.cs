/*
 * Decides whether adding a storage would push its user count over the licensed limit for that
 * storage's protocol. Handle first asks IStorageLicenseClient for the user count including the new
 * storage, and throws UserLimitExceededException if the count could not be fetched. It then reads
 * the license from ILicenseClient, picks the limit field by ProtocolType and compares the two.
 */
using JetBrains.Annotations;
using MediatR;
using jalridex.mdcs.license.client;
using jalridex.mdcs.models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    [UsedImplicitly]
    public class UserLimitExceededQueryHandler :
        IRequestHandler<UserLimitExceededQueryRequest, UserLimitExceededQueryResponse>
    {
        private readonly IStorageLicenseClient _storageLicenseClient;
        private readonly ILicenseClient _licenseClient;

        public UserLimitExceededQueryHandler(IStorageLicenseClient storageLicenseClient, ILicenseClient licenseClient)
        {
            _storageLicenseClient = storageLicenseClient ?? throw new ArgumentNullException(nameof(storageLicenseClient));
            _licenseClient = licenseClient ?? throw new ArgumentNullException(nameof(licenseClient));
        }

        public async Task<UserLimitExceededQueryResponse> Handle(UserLimitExceededQueryRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var countUsersResponse = await _storageLicenseClient.CountUsersInStorage(request.Storage, cancellationToken).ConfigureAwait(false);

            // A failed count is reported as an exception rather than as a false answer, so the
            // license is never fetched in that case.
            if (countUsersResponse.Result == CountUsersResponse.Types.Result.ErrorWhileFetchingUsersCount)
            {
                throw new UserLimitExceededException(
                    "REST_API_MSG_LICENSE_VALIDATION_FAILED_USER_COUNT_FETCH_FAILED",
                    "License validation failed because fetching user count for the requested storage has failed");
            }

            // No stored licence (the client answers null) licenses no users.
            var licenseResponse = await _licenseClient.GetLicense(cancellationToken).ConfigureAwait(false) ?? new LicenseResponse();

            // Each protocol maps to one limit field, for example GraphSdk to OneDriveUserLimit. A
            // protocol outside these five throws ArgumentOutOfRangeException.
            var userLimit = request.Storage.StorageType.ProtocolType switch
            {
                StorageProtocolType.Smb => licenseResponse.SmbUserLimit,
                StorageProtocolType.GraphSdk => licenseResponse.OneDriveUserLimit,
                StorageProtocolType.BoxSdk => licenseResponse.BoxUserLimit,
                StorageProtocolType.AwsSdk => licenseResponse.AmazonS3UserLimit,
                StorageProtocolType.AzureBlobSdk => licenseResponse.AzureBlobUserLimit,
                _ => throw new ArgumentOutOfRangeException()
            };

            var isUserLimitExceeded = IsUserLimitExceeded(countUsersResponse.UsersCountOnNewStorage, userLimit);
            
            return new UserLimitExceededQueryResponse { IsExceeded = isUserLimitExceeded };
        }

        /// <summary>
        /// A limit of -1 never counts as exceeded. For example, 11 users against a limit of 10 is
        /// exceeded, 10 against 10 is not, and any count against -1 is not. With a limit of 0, a
        /// single user is already over.
        /// </summary>
        private static bool IsUserLimitExceeded(long userCountWithNewStorage, long userCountLimit) =>
            userCountWithNewStorage > userCountLimit && userCountLimit != -1;
    }
}
