/*
 * Reports the build version as major.minor.build, wrapped in an already completed task. In the
 * Development environment it uses a fixed development version. Otherwise it reads the
 * BUILD_VERSION environment variable and parses it as a Version. Nothing runs asynchronously, and
 * the cancellation token is never consulted.
 */
namespace jalridex.mdcs.api.gateway
{
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.Extensions.Hosting;
    using jalridex.mdcs.common;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    internal sealed class GetBuildVersionDtoQuery : IGetBuildVersionDtoQuery
    {
        #region Private members

        private readonly IWebHostEnvironment _webHostEnvironment;

        #endregion

        #region Constructors

        public GetBuildVersionDtoQuery(IWebHostEnvironment webHostEnvironment)
        {
            _webHostEnvironment = webHostEnvironment ?? throw new ArgumentNullException(nameof(webHostEnvironment));
        }

        #endregion

        #region Public methods

        public Task<BuildVersionDto> Execute(CancellationToken cancellationToken = default)
        {
            if (_webHostEnvironment.IsDevelopment())
            {
                return Task.FromResult(CreateBuildVersionDto(CommonVersions.DevelopmentVersion));
            }

            string buildVersion = Environment.GetEnvironmentVariable("BUILD_VERSION");
            // An unset variable yields null and fails to parse just like a malformed string, so
            // both cases throw rather than falling back to a default version.
            if (!Version.TryParse(buildVersion, out Version outVersion))
            {
                throw new UnableToRetrieveBuildVersionException($"Unable to parse: {buildVersion}");
            }

            return Task.FromResult(CreateBuildVersionDto(outVersion));
        }

        #endregion

        #region Private methods

        private static BuildVersionDto CreateBuildVersionDto(Version version)
        {
            return new BuildVersionDto
            {
                Version = $"{version.Major}.{version.Minor}.{version.Build}"
            };
        }

        #endregion
    }
}
