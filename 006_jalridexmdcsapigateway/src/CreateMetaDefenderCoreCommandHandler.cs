/*
 * Builds an unsaved core model from a create request, filling in the pool id, a default timeout
 * and the server's IP address. The pool id comes from the request unless it is blank, in which
 * case the default pool is looked up. The IP is found by pinging the host taken from the URL.
 * Nothing is stored here; the caller decides what to do with the model.
 */
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public class CreateMetaDefenderCoreCommandHandler : IRequestHandler<CreateMetaDefenderCoreCommandRequest, CreateMetaDefenderCoreCommandResponse>
    {
        private readonly ICorePoolProvider _corePoolProvider;


        public CreateMetaDefenderCoreCommandHandler(ICorePoolProvider corePoolProvider)
        {
            _corePoolProvider = corePoolProvider ?? throw new ArgumentNullException(nameof(corePoolProvider));
        }


        public async Task<CreateMetaDefenderCoreCommandResponse> Handle(CreateMetaDefenderCoreCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A null, empty or whitespace CorePoolId falls back to the default pool; if there is
            // no default pool, the id becomes null.
            var corePoolId = !string.IsNullOrWhiteSpace(request.CorePoolId)
                ? request.CorePoolId
                : await GetDefaultPoolId(cancellationToken).ConfigureAwait(false);
            
            var createMetadefenderCoreCommandResponse = new CreateMetaDefenderCoreCommandResponse
            {
                MetaDefenderCore = new MetaDefenderCore
                {
                    ApiKey = request.ApiKey,
                    WorkflowRule = request.WorkflowRule,
                    Timeout = request.Timeout ?? new TimeSpan(1,0,0),
                    Url = request.Url,
                    Ip = GetCoreIpAddress(request.Url),
                    UserAgent = request.UserAgent,
                    CorePoolId = corePoolId
                }
            };

            return createMetadefenderCoreCommandResponse;
        }


        private async Task<string> GetDefaultPoolId(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var corePool = await _corePoolProvider.GetDefault(cancellationToken).ConfigureAwait(false);

            return corePool?.Id;
        }


        /// <summary>
        /// Resolves the address by sending a synchronous ping to the URL's host, so the calling
        /// thread blocks until the reply arrives. A blank URL gives an empty string, and an invalid
        /// URL makes new Uri throw.
        /// </summary>
        private static string GetCoreIpAddress(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            var uri = new Uri(url);

            using (var ping = new Ping())
            {
                var reply = ping.Send(uri.Host);
                var hostAddress = reply?.Address.ToString();

                if (string.IsNullOrWhiteSpace(hostAddress) || string.Equals(hostAddress, "0.0.0.0"))
                {
                    return string.Empty;
                }

                // IPv6 loopback is stored as IPv4 loopback; for example, a ping to localhost that
                // answers from ::1 gives 127.0.0.1.
                return hostAddress.Equals("::1") ? "127.0.0.1" : hostAddress;
            }
        }
    }
}
