using MediatR;

using System;
using System.Threading;
using System.Threading.Tasks;

using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    ///     Handles the generation of new jwt access token and refresh token
    ///     Also updates the refresh token database
    /// </summary>
    internal class GenerateTokenCommandHandler : IRequestHandler<GenerateTokenCommandRequest, GenerateTokenCommandResponse>
    {
        private readonly IAuthTokenHelper _authTokenHelper;
        private readonly IRefreshTokenProvider _refreshTokenProvider;

        /// <summary>
        ///     Constructor for <see cref="GenerateTokenCommandHandler" />
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown if any of the dependencies is null</exception>
        /// <param name="authTokenHelper">The helper for auth token generation</param>
        /// <param name="refreshTokenProvider">The database collection for refresh tokens</param>
        public GenerateTokenCommandHandler(IAuthTokenHelper authTokenHelper, IRefreshTokenProvider refreshTokenProvider)
        {
            _authTokenHelper = authTokenHelper ?? throw new ArgumentNullException(nameof(authTokenHelper));
            _refreshTokenProvider = refreshTokenProvider ?? throw new ArgumentNullException(nameof(refreshTokenProvider));
        }

        public async Task<GenerateTokenCommandResponse> Handle(GenerateTokenCommandRequest request, CancellationToken cancellationToken)
        {
            // A new refresh token is stored on every call. Earlier refresh tokens of the user are
            // not removed here.
            cancellationToken.ThrowIfCancellationRequested();

            // The refresh token is made and saved before the access token, because the JWT is
            // built from it. If Add throws, no access token is issued.
            AuthToken refreshToken = _authTokenHelper.GenerateRefreshToken(request.UpdatedUser.Id);
            await _refreshTokenProvider.Add(refreshToken, cancellationToken).ConfigureAwait(false);

            JwtToken jwtToken = _authTokenHelper.GenerateJwtAccessToken(request.UpdatedUser, refreshToken);

            return new GenerateTokenCommandResponse
            {
                RefreshToken = refreshToken,
                JwtToken = jwtToken
            };
        }
    }
}
