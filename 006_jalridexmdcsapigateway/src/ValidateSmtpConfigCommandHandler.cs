/*
 * Checks an SMTP configuration for required and mutually dependent fields and returns the first
 * rule it breaks, or Success. Rules run in a fixed order: host, port, username without password,
 * password without username, and then a domain without full credentials. Nothing here awaits, so
 * each result is wrapped in an already completed Task and the cancellation token is not read.
 */
using MediatR;

using System.Threading;
using System.Threading.Tasks;

using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class ValidateSmtpConfigCommandHandler : IRequestHandler<ValidateSmtpConfigCommandRequest, ValidateSmtpConfigCommandResponse>
    {
        public Task<ValidateSmtpConfigCommandResponse> Handle(ValidateSmtpConfigCommandRequest request, CancellationToken cancellationToken)
        {
            Smtp smtpConfig = request.SmtpConfig;

            // With no host, the port decides the failure: any port text means a host is needed to
            // go with it, and no port text means the host alone is reported as required.
            if (smtpConfig.Host.IsNullOrWhiteSpace())
            {
                // The port is judged by its string form: empty or whitespace text counts as no
                // port, and any other text counts as a port value.
                if (!smtpConfig.Port.ToString().IsNullOrWhiteSpace())
                {
                    return Task.FromResult(
                        new ValidateSmtpConfigCommandResponse
                        {
                            Result = ValidateSmtpConfigCommandResponse.ResultType.FailedHostCannotBeNullIfPortHasValue,
                            ResponseKey = UiLocalizationKey.Smtp.ValidateSmtpConfigFailedHostCannotBeNullIfPortHasValue,
                            ResponseMessage = UiLocalizationMessage.Smtp.ValidateSmtpConfigFailedHostCannotBeNullIfPortHasValue
                        }
                    );
                }

                return Task.FromResult(
                    new ValidateSmtpConfigCommandResponse
                    {
                        Result = ValidateSmtpConfigCommandResponse.ResultType.FailedHostIsRequired,
                        ResponseKey = UiLocalizationKey.Smtp.ValidateSmtpConfigFailedHostIsRequired,
                        ResponseMessage = UiLocalizationMessage.Smtp.ValidateSmtpConfigFailedHostIsRequired
                    }
                );
            }

            // Reached only with a host set, so a blank port here is reported on its own as
            // required.
            if (smtpConfig.Port.ToString().IsNullOrWhiteSpace())
            {
                return Task.FromResult(
                    new ValidateSmtpConfigCommandResponse
                    {
                        Result = ValidateSmtpConfigCommandResponse.ResultType.FailedPortIsRequired,
                        ResponseKey = UiLocalizationKey.Smtp.ValidateSmtpConfigFailedPortIsRequired,
                        ResponseMessage = UiLocalizationMessage.Smtp.ValidateSmtpConfigFailedPortIsRequired
                    }
                );
            }

            // These two checks together require the username and password to be given as a pair or
            // not at all.
            if (HasUsernameButNoPassword(smtpConfig))
            {
                return Task.FromResult(
                    new ValidateSmtpConfigCommandResponse
                    {
                        Result = ValidateSmtpConfigCommandResponse.ResultType.FailedPasswordCannotBeNullIfUsernameHasValue,
                        ResponseKey = UiLocalizationKey.Smtp.ValidateSmtpConfigFailedPasswordCannotBeNullIfUsernameHasValue,
                        ResponseMessage = UiLocalizationMessage.Smtp.ValidateSmtpConfigFailedPasswordCannotBeNullIfUsernameHasValue
                    }
                );
            }

            if (HasPasswordButNoUsername(smtpConfig))
            {
                return Task.FromResult(
                    new ValidateSmtpConfigCommandResponse
                    {
                        Result = ValidateSmtpConfigCommandResponse.ResultType.FailedUsernameCannotBeNullIfPasswordHasValue,
                        ResponseKey = UiLocalizationKey.Smtp.ValidateSmtpConfigFailedUsernameCannotBeNullIfPasswordHasValue,
                        ResponseMessage = UiLocalizationMessage.Smtp.ValidateSmtpConfigFailedUsernameCannotBeNullIfPasswordHasValue
                    }
                );
            }

            // Both pair checks above have passed, so credentials are either both set or both
            // blank. This therefore fires only when both are blank and a domain is set, for
            // example Domain "corp" with an empty Username and Password.
            if (HasDomainButNoUsernameOrPassword(smtpConfig))
            {
                return Task.FromResult(
                    new ValidateSmtpConfigCommandResponse
                    {
                        Result = ValidateSmtpConfigCommandResponse.ResultType.FailedDomainCannotHaveValueIfUsernameOrPasswordIsNotProvided,
                        ResponseKey = UiLocalizationKey.Smtp.ValidateSmtpConfigFailedDomainCannotHaveValueIfUsernameOrPasswordIsNotProvided,
                        ResponseMessage = UiLocalizationMessage.Smtp.ValidateSmtpConfigFailedDomainCannotHaveValueIfUsernameOrPasswordIsNotProvided
                    }
                );
            }

            // Reached with a host and port set, and with credentials either both given or both
            // absent, with no domain in the latter case.
            return Task.FromResult(
                new ValidateSmtpConfigCommandResponse
                {
                    Result = ValidateSmtpConfigCommandResponse.ResultType.Success,
                    ResponseKey = "REST_API_MSG_SUCCESS",
                    ResponseMessage = "Successful request"
                }
            );
        }

        private static bool HasUsernameButNoPassword(Smtp smtp)
        {
            return !smtp.Username.IsNullOrWhiteSpace() && smtp.Password.IsNullOrWhiteSpace();
        }

        private static bool HasPasswordButNoUsername(Smtp smtp)
        {
            return !smtp.Password.IsNullOrWhiteSpace() && smtp.Username.IsNullOrWhiteSpace();
        }

        private static bool HasDomainButNoUsernameOrPassword(Smtp smtp)
        {
            return !smtp.Domain.IsNullOrWhiteSpace() && (smtp.Username.IsNullOrWhiteSpace() || smtp.Password.IsNullOrWhiteSpace());
        }
    }
}
