/*
 * Asynchronously creates a file tagging auditor for a current user id.
 */
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public interface IPostActionsAuditorFactory
    {
        Task<IFileTaggingAuditor> CreateFileTaggingAuditor(string currentUserId);
    }
}
