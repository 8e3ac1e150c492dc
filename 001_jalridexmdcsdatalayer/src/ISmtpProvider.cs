using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer;

/// <summary>
/// A set of commands specific to the management of smtp data
/// </summary>
public interface ISmtpProvider
{
    /// <summary>
    /// Get first smtp config
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<Smtp> GetFirst(CancellationToken cancellationToken = default);

    /// <summary>
    /// Create or update an smtp 
    /// </summary>
    /// <param name="updatedSmtpConfig"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<bool> Upsert(Smtp updatedSmtpConfig, CancellationToken cancellationToken = default);
}
