/*
 * Loads the security checklist for one storage Id and turns it into a DTO. A missing checklist
 * yields FailedToGetSecurityChecklistNotFound with a localized key and message. Otherwise the
 * items are converted and returned under Success, together with the last update time, score and
 * enabled flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class GetSecurityChecklistQuery : IGetSecurityChecklistQuery
    {
        private readonly ISecurityChecklistProvider _securityChecklistProvider;
        private readonly string _storageId;
        
        public GetSecurityChecklistQuery(ISecurityChecklistProvider securityChecklistProvider, string storageId)
        {
            _securityChecklistProvider =
                securityChecklistProvider ?? throw new ArgumentNullException(nameof(securityChecklistProvider));
            // A null storage Id fails at construction. An empty one is accepted and passed to the
            // provider as is.
            _storageId = storageId ?? throw new ArgumentNullException(nameof(storageId));
        }
        
        public async Task<GetSecurityChecklistDto> Execute(CancellationToken cancellationToken = default)
        {
            // Cancellation is checked before the provider call, and the token is also passed on to
            // that call.
            cancellationToken.ThrowIfCancellationRequested();
            
            var securityChecklist = await _securityChecklistProvider.GetByStorageId(_storageId, cancellationToken)
                .ConfigureAwait(false);

            // Only a null return counts as not found. The success DTO leaves ResponseKey and
            // ResponseMessage unset.
            if (securityChecklist is null)
            {
                return new GetSecurityChecklistDto
                {
                    Result = GetSecurityChecklistDto.ResultType.FailedToGetSecurityChecklistNotFound,
                    ResponseKey = UiLocalizationKey.SecurityChecklist.FailedToGetSecurityChecklistNotFound,
                    ResponseMessage = UiLocalizationMessage.SecurityChecklist.FailedToGetSecurityChecklistNotFound
                };
            }

            var securityChecklistItemDtoRepository =
                SecurityChecklistItemToSecurityChecklistItemDtoConverter.Convert(securityChecklist.Items);

            return new GetSecurityChecklistDto
            {
                Items = securityChecklistItemDtoRepository,
                LastUpdateTime = securityChecklist.LastUpdateTime,
                Score = securityChecklist.Score,
                Result = GetSecurityChecklistDto.ResultType.Success,
                IsEnabled = securityChecklist.IsEnabled
            };
        }
    }
}
