/*
 * Serves the onboarding configuration to any caller and lets an authenticated caller mark
 * onboarding as finished. The read builds a query from the query factory and returns its result.
 * Finishing sends a command through MediatR.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Swashbuckle.AspNetCore.Annotations;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Every action requires an authenticated caller under the default policy unless it opts out,
    /// as the configuration read does with AllowAnonymous.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    [SwaggerTag("Manage onboarding")]
    public class OnboardingController : ControllerBase
    {
        private readonly IMediator _mediator;
        private readonly IQueryFactory _queryFactory;        

        public OnboardingController(IMediator mediator, IQueryFactory queryFactory)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _queryFactory = queryFactory ?? throw new ArgumentNullException(nameof(queryFactory));            
        }
        /// <summary>
        /// Get initial onboarding configuration 
        /// </summary>
        [HttpGet]
        [AllowAnonymous]
        [SwaggerOperation("Fetch onboarding configuration")]
        public async Task<ActionResult<OnboardingDto>> GetOnboardingConfig(CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Returns whatever the query yields with 200, without checking it first.
            var result = await _queryFactory.GetOnboardingDtoQuery().Execute(cancellationToken).ConfigureAwait(false);

            return Ok(result);
        }

        /// <summary>
        /// Finish onboarding
        /// </summary>
        [HttpPost]
        [SwaggerOperation("Finish onboarding")]
        public async Task<ActionResult<OnboardingDto>> FinishOnboarding(CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The command carries no data. The response is the fixed success value and ignores
            // what the handler returns, so a handler failure reaches the client only as an
            // exception.
            await _mediator.Send(new FinishOnBoardingCommandRequest(), cancellationToken).ConfigureAwait(false);

            return Ok(RestResponse.Success);
        }
    }
}
