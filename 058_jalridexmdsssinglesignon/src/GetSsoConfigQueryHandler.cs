/*
 * Returns the stored SSO configuration. Handle reads the first configuration record and wraps it
 * in a Success response, or returns NotFound with no configuration when none is stored;
 * cancellation is checked once, before the lookup.
 */
using MediatR;
using jalridex.mdcs.data.layer;

namespace jalridex.mdss.singlesignon;

public class GetSsoConfigQueryHandler : IRequestHandler<GetSsoConfigQueryRequest, GetSsoConfigQueryResponse>
{
    private readonly ISsoConfigProvider _ssoSsoConfigProvider;

    public GetSsoConfigQueryHandler(ISsoConfigProvider ssoConfigProvider)
    {
        _ssoSsoConfigProvider = ssoConfigProvider ?? throw new ArgumentNullException(nameof(ssoConfigProvider));
    }

    public async Task<GetSsoConfigQueryResponse> Handle(GetSsoConfigQueryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Only the first record is read, the same record UpdateSsoConfigCommandHandler overwrites;
        // its client secret is returned as stored, without decryption.
        var ssoConfigDb = await _ssoSsoConfigProvider.GetFirst(cancellationToken).ConfigureAwait(false);
        if (ssoConfigDb == null)
        {
            return new GetSsoConfigQueryResponse
            {
                Result = GetSsoConfigQueryResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_GET_SSO_CONFIG_FAILED_NOT_FOUND",
                ResponseMessage = "Unable to retrieve the SSO configuration. It cannot be found."
            };
        }

        return new GetSsoConfigQueryResponse
        {
            SsoConfig = ssoConfigDb,
            Result = GetSsoConfigQueryResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }
}
