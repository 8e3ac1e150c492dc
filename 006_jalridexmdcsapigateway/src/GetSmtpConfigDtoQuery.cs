/*
 * Loads the single stored SMTP configuration and copies its connection, sender and security
 * settings into a query response. When no configuration is stored, only a NotFound result is
 * returned. That response has no message key or text, unlike the other configuration queries.
 */
namespace jalridex.mdcs.api.gateway
{
    using jalridex.mdcs.data.layer;
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Models = jalridex.mdcs.models;

    internal sealed class GetSmtpConfigDtoQuery : IGetSmtpConfigDtoQuery
    {
        #region Private members

        private readonly ISmtpProvider _smtpProvider;

        #endregion

        #region Constructors

        public GetSmtpConfigDtoQuery(ISmtpProvider smtpProvider)
        {
            _smtpProvider = smtpProvider ?? throw new ArgumentNullException(nameof(smtpProvider));
        }

        #endregion

        #region Public methods

        public async Task<GetSmtpConfigQueryResponse> Execute(CancellationToken cancellationToken = default)
        {
            // The token is passed to GetFirst, and nothing here checks it beforehand.
            Models.Smtp smtpResource = await _smtpProvider.GetFirst(cancellationToken).ConfigureAwait(false);

            if (smtpResource == null)
            {
                // A NotFound response carries no settings; callers must check Result before
                // reading any other field.
                return new GetSmtpConfigQueryResponse
                {
                    Result = GetSmtpConfigQueryResponse.ResultType.NotFound
                };
            }

            // The response includes only the fields listed here, copied one for one from the
            // stored record, such as the port and the certificate-warning and enabled flags.
            return new GetSmtpConfigQueryResponse
            {
                Result = GetSmtpConfigQueryResponse.ResultType.Success,
                Host = smtpResource.Host,
                Port = smtpResource.Port,
                BaseUrl = smtpResource.BaseUrl,
                SenderAddress = smtpResource.SenderAddress,
                SenderName = smtpResource.SenderName,
                Domain = smtpResource.Domain,
                Username = smtpResource.Username,
                SecureSocketOption = smtpResource.SecureSocketOption,
                IgnoreCertWarnings = smtpResource.IgnoreCertWarnings,
                IsSmtpEnabled = smtpResource.IsSmtpEnabled
            };
        }

        #endregion
    }
}
