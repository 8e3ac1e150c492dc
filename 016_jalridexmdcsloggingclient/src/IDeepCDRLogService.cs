using jalridex.mdcs.models;

namespace jalridex.mdcs.logging.client;
/// <summary>
/// Deep Cdr Log Service Client
/// </summary>
public interface IDeepCdrLogService
{
    /// <summary>
    /// Log encrypted file revert event
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="user"></param>
    /// <param name="isSuccess"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task LogRevertEncryptedFile(string filePath, User user, bool isSuccess, DeepCdrLog.DeepCdrLogAction deepCdrLogAction, CancellationToken cancellationToken = default);
}
