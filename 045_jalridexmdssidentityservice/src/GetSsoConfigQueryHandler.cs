/*
 * Answers the SSO configuration query by choosing one of two repository lookups from
 * request.QueryToCall and converting the found entity to a DTO. GetFirst ignores Provider and
 * SsoType. GetByFilter passes both through, cast to the core infrastructure enum types, and either
 * may be null. A found configuration yields Success with a success message key, and a null result
 * yields NotFound with its own key. An unrecognized QueryToCall value throws
 * ArgumentOutOfRangeException.
 */
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.database.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

/// <summary>
///     Handles query requests for retrieving the SSO configuration.
/// </summary>
internal class GetSsoConfigQueryHandler: IRequestHandler<GetSsoConfigQueryRequest, GetSsoConfigQueryResponse>
{
    private ISsoConfigRepository _ssoConfigRepository;

    /// <summary>
    ///     Initializes a new instance of the <see cref="GetSsoConfigQueryHandler" />
    /// </summary>
    /// <param name="ssoConfigRepository"></param>
    public GetSsoConfigQueryHandler(ISsoConfigRepository ssoConfigRepository)
    {
        _ssoConfigRepository = ssoConfigRepository;
    }

    /// <inheritdoc/>
    public async Task<GetSsoConfigQueryResponse> Handle(GetSsoConfigQueryRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Nullable because either lookup may return null when nothing matches, and the check below
        // branches on that.
        SsoConfig? ssoConfig;
        switch (request.QueryToCall)
        {
            case SsoConfigQueryToCall.GetFirst:
                ssoConfig = await _ssoConfigRepository.GetFirst(cancellationToken);
                break;
            case SsoConfigQueryToCall.GetByFilter:
                ssoConfig = await _ssoConfigRepository.GetByFilter((jalridex.mdss.core.infrastructure.SingleSignOnProvider?)request.Provider, (jalridex.mdss.core.infrastructure.SingleSignOnType?)request.SsoType, cancellationToken);
                break;
            default:
                // Reached only for a QueryToCall value outside the two handled members, for
                // example an arbitrary integer cast to the enum.
                throw new ArgumentOutOfRangeException(nameof(request));
        }

        if (ssoConfig != null)
        {
            return new GetSsoConfigQueryResponse
            {
                SsoConfig = SsoConfigConverter.ConvertToDto(ssoConfig),
                Result = GetSsoConfigQueryResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request"
            };
        }
        else
        {
            // SsoConfig is left null in this response, so callers must check Result before reading
            // it.
            return new GetSsoConfigQueryResponse
            {
                Result = GetSsoConfigQueryResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_GET_SSO_CONFIG_FAILED_NOT_FOUND",
                ResponseMessage = "Unable to retrieve the SSO configuration. It cannot be found."
            };
        }
    }
}
