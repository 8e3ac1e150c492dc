/*
 * Exposes a GET endpoint at api/version that returns the build version; it needs no authentication
 * and is hidden from the API explorer. Each request takes a query from the injected factory and
 * runs it.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

namespace jalridex.mdcs.api.gateway
{
    [ApiController]
    [Route("api/[controller]")]
    [AllowAnonymous]
    [SwaggerTag("List version information")]
    public class VersionController: ControllerBase
    {
        private readonly IVersionQueryFactory _versionQueryFactory;

        public VersionController(IVersionQueryFactory versionQueryFactory)
        {
            _versionQueryFactory = versionQueryFactory ?? throw new ArgumentNullException(nameof(versionQueryFactory));
        }

        [HttpGet]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<ActionResult<BuildVersionDto>> GetBuildVersion()
        {
            // A new query object is taken from the factory on every call rather than being stored
            // on the controller.
            var version = await _versionQueryFactory.GetBuildVersionDtoQuery()
                .Execute()
                .ConfigureAwait(false);
                
            return Ok(version);
        }
    }
}
