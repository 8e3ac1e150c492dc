/*
 * Reads the single stored retention configuration and maps it into a DTO. The DTO holds the audit
 * retention days and the report retention settings. A missing configuration yields a NotFound
 * result with a message key rather than an exception.
 */
namespace jalridex.mdcs.api.gateway
{
    using jalridex.mdcs.data.layer;
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Models = jalridex.mdcs.models;

    internal sealed class GetRetentionConfigDtoQuery : IGetRetentionConfigDtoQuery
    {
        #region Private members

        private readonly IRetentionProvider _retentionProvider;

        #endregion

        #region Constructors

        public GetRetentionConfigDtoQuery(IRetentionProvider retentionProvider)
        {
            _retentionProvider = retentionProvider ?? throw new ArgumentNullException(nameof(retentionProvider));
        }

        #endregion

        #region Public methods

        public async Task<RetentionConfigDto> Execute(CancellationToken cancellationToken = default)
        {
            // GetFirst returns the first stored configuration, or null when none exists. The token
            // is passed on, but nothing is checked here before the call.
            Models.RetentionConfig retentionConfig = await _retentionProvider.GetFirst(cancellationToken).ConfigureAwait(false);

            if (retentionConfig == null)
            {
                return new RetentionConfigDto
                {
                    Result = RetentionConfigDto.ResultType.NotFound,
                    ResponseKey = "REST_API_MSG_RETENTION_NOT_FOUND",
                    ResponseMessage = "Retention configuration not found"
                };
            }

            // Report retention is copied field by field into a new ReportRetentionDto. This step
            // needs ReportRetentionConfiguration to be present on any stored configuration.
            return new RetentionConfigDto
            {
                Result = RetentionConfigDto.ResultType.Success,
                RetentionAuditDays = retentionConfig.RetentionAuditDays,
                ReportRetentionConfiguration = new ReportRetentionDto
                {
                    RetentionDays = retentionConfig.ReportRetentionConfiguration.RetentionDays,
                    IsEnabled = retentionConfig.ReportRetentionConfiguration.IsEnabled
                }
            };
        }

        #endregion
    }
}
