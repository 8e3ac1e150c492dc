/*
 * Declares an asynchronous hook that records the result of an SMTP configuration update.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
  public interface ISmtpAuditor
  {
    Task LogSmtp(UpdateSmtpConfigCommandResponse result, CancellationToken cancellationToken = default);
  }
}
