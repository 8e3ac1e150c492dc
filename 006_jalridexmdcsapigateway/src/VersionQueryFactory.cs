/*
 * Creates a new build-version query per call, passing on the hosting environment injected at
 * construction; the constructor rejects a null environment.
 */
using Microsoft.AspNetCore.Hosting;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class VersionQueryFactory : IVersionQueryFactory
    {
        private readonly IWebHostEnvironment _webHostEnvironment;

        public VersionQueryFactory(IWebHostEnvironment webHostEnvironment) =>
            _webHostEnvironment = webHostEnvironment ?? throw new ArgumentNullException(nameof(webHostEnvironment));

        public IGetBuildVersionDtoQuery GetBuildVersionDtoQuery() => new GetBuildVersionDtoQuery(_webHostEnvironment);
    }
}
