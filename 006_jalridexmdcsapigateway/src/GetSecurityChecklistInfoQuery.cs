/*
 * Builds a summary of the security checklist from the full checklist query. On success it passes
 * through the score and enabled flag and adds two counts over the items. On any other result it
 * returns FailedToRetrieveSecurityChecklist, carrying the inner query's response key and message
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class GetSecurityChecklistInfoQuery : IGetSecurityChecklistInfoQuery
    {
        private readonly IGetSecurityChecklistQuery _getSecurityChecklistQuery;
        
        
        public GetSecurityChecklistInfoQuery(IGetSecurityChecklistQuery getSecurityChecklistQuery)
        {
            _getSecurityChecklistQuery = getSecurityChecklistQuery ?? throw new ArgumentNullException(nameof(getSecurityChecklistQuery));
        }

        public async Task<GetSecurityChecklistInfoDto> Execute(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            var getSecurityChecklistQueryRes = await _getSecurityChecklistQuery.Execute(cancellationToken).ConfigureAwait(false);

            // Every result other than Success, whatever the specific failure, is folded into one
            // failure type. Score, the counts and IsEnabled stay at their defaults.
            if (getSecurityChecklistQueryRes.Result != GetSecurityChecklistDto.ResultType.Success)
            {
                return new GetSecurityChecklistInfoDto
                {
                    Result = GetSecurityChecklistInfoDto.ResultType.FailedToRetrieveSecurityChecklist,
                    ResponseKey = getSecurityChecklistQueryRes.ResponseKey,
                    ResponseMessage = getSecurityChecklistQueryRes.ResponseMessage
                };
            }
                
            return new GetSecurityChecklistInfoDto
            {
                Result = GetSecurityChecklistInfoDto.ResultType.Success,
                Score = getSecurityChecklistQueryRes.Score,
                ResolvedItemsCount = GetNumberOfResolvedItems(getSecurityChecklistQueryRes.Items),
                EnabledItemsCount = GetNumberOfEnabledItems(getSecurityChecklistQueryRes.Items),
                IsEnabled = getSecurityChecklistQueryRes.IsEnabled
            };
        }

        /// <summary>
        /// Counts items that are both enabled and Passed, so a disabled item that passed is
        /// ignored. For example, items (enabled, Passed), (disabled, Passed) and (enabled, not
        /// Passed) give 1 resolved and 2 enabled.
        /// </summary>
        private static int GetNumberOfResolvedItems(IEnumerable<SecurityChecklistItemDto> securityChecklistItems)
        {
            return securityChecklistItems.Count(o => o.IsEnabled 
                                                     && o.Status == SecurityChecklistItemStatus.Passed);
        }
        
        /// <summary>
        /// Counts enabled items whatever their status; this is the denominator paired with the
        /// resolved count. Items is enumerated once here and once above.
        /// </summary>
        private static int GetNumberOfEnabledItems(IEnumerable<SecurityChecklistItemDto> securityChecklistItems)
        {
            return securityChecklistItems.Count(o => o.IsEnabled);
        }
    }
}
