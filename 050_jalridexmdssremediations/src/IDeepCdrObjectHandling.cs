using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents a deep CDR remediation contract.
/// </summary>
public interface IDeepCdrObjectHandling
{
    /// <summary>
    /// Executes the deep CDR remediation.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    Task<DeepCdrObjectHandlingResult> Execute(CancellationToken cancellationToken = default);
}
