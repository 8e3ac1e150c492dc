/*
 * Logs a user registration through the user log service only when it succeeded; unlike the other
 * auditors it does not derive from AuditorBase and takes no current user, logging the user carried
 * on the result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.api.gateway;
using jalridex.mdcs.logging.client;

namespace jalridex.mdcs.api.gateway
{
	internal sealed class RegisterAuditor : IRegisterAuditor
	{
		private readonly IUserLogService _userLogService;

		public RegisterAuditor(IUserLogService userLogService)
		{
			_userLogService = userLogService ?? throw new ArgumentNullException(nameof(userLogService));
		}

		public async Task LogRegisterUser(RegisterUserDto result, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();

			if (result.Result == RegisterUserDto.ResultType.Success)
			{
				// Failed registrations write nothing.
				await _userLogService.LogRegisterUser(result.User, cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
