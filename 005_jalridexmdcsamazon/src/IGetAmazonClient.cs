using Amazon.Runtime;

namespace jalridex.mdcs.amazon;

/// <summary>
/// Provides methods for obtaining Amazon service clients configured differently for client side encryption.
/// </summary>
/// <typeparam name="T">Type implementing <see cref="IAmazonService"/>.</typeparam>
public interface IGetAmazonClient<T> where T : IAmazonService
{
    /// <summary>
    /// Retrieves the client with setup in place to use an IAM role-based authentication model.
    /// </summary>
    /// <param name="s3ClientSetupInformation">Client information for setup.</param>
    /// <param name="cancellationToken">Token to cancel the operation.</param>
    /// <returns>Task caller with a result.</returns>
    Task<T> GetClientUsingIamRole(S3ClientSetupInformation s3ClientSetupInformation,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves the client with setup in place to use an IAM user-based authentication model.
    /// </summary>
    /// <param name="s3ClientSetupInformation">Client information for setup.</param>
    /// <param name="cancellationToken">Token to cancel the operation.</param>
    /// <returns>Task caller with a result.</returns>
    Task<T> GetClientUsingBasicCredentials(S3ClientSetupInformation s3ClientSetupInformation,
        CancellationToken cancellationToken = default);
}
