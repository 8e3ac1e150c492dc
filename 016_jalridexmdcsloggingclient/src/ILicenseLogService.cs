using jalridex.mdcs.models;
using System.Threading.Tasks;

namespace jalridex.mdcs.logging.client
{
    /// <summary>
    /// Only license status changes are logged through this interface.
    /// </summary>
    public interface ILicenseLogService
    {
        /// <summary>
        /// Log license status
        /// </summary>
        /// <param name="action"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task LogLicenseStatus(LicenseAction action, User user, CancellationToken cancellationToken = default);
    }
}
