using MediatR;

using System;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <inheritdoc cref="IUpdateSmtpConfigPipeline" />
    public sealed class UpdateSmtpConfigPipeline : IUpdateSmtpConfigPipeline
    {
        private readonly IMediator _mediator;

        private readonly ISmtpProvider _smtpProvider;

        /// <summary>
        ///     Initializes a new instance of the <see cref="UpdateSmtpConfigPipeline" /> class.
        /// </summary>
        /// <param name="smtpProvider">
        ///     Database repository for the <see cref="Smtp" /> class. Responsible for CRUD
        ///     operations.
        /// </param>
        /// <param name="mediator">
        ///     The implemented mediator which will handle the sending of requests with the possible
        ///     responses. This needs to be used because of the <see cref="PipelineBehavior{TRequest, TResponse}" />, which MUST
        ///     run after each request that comes from the Rest API.
        /// </param>
        public UpdateSmtpConfigPipeline(ISmtpProvider smtpProvider, IMediator mediator)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _smtpProvider = smtpProvider ?? throw new ArgumentNullException(nameof(smtpProvider));
        }

        /// <summary>
        ///     Handles a <see cref="UpdateSmtpConfigCommandRequest" /> through this pipeline.
        /// </summary>
        /// <param name="request">The request with the required information to update the SMTP configuration.</param>
        /// <param name="cancellationToken">
        ///     Notifies the pipeline that it should cancel the operation / request (if it has not already been
        ///     completed).
        /// </param>
        /// <returns>
        ///     A <see cref="UpdateSmtpConfigCommandResponse" /> which is serialized through the Rest Api and has details
        ///     about the result of the operation.
        /// </returns>
        /// <exception cref="OperationCanceledException">The Rest Api request has been cancelled by a cancellation request.</exception>
        public async Task<UpdateSmtpConfigCommandResponse> Handle(UpdateSmtpConfigCommandRequest request, CancellationToken cancellationToken)
        {
            // With nothing stored yet (a fresh install), the request is merged with an empty
            // configuration and the upsert below creates the first record.
            Smtp oldSmtpConfig = await _smtpProvider.GetFirst(cancellationToken).ConfigureAwait(false) ?? new Smtp();

            // The merge of the old configuration with the request fields is done by the
            // CreateSmtpConfig handler through the mediator. The result is what gets validated and
            // stored, not the raw request.
            CreateSmtpConfigCommandResponse newSmtpConfigCommandResponse = await _mediator.Send(
                new CreateSmtpConfigCommandRequest
                {
                    OldSmtp = oldSmtpConfig,
                    UpdateSmtpConfigCommandRequest = request
                }, cancellationToken).ConfigureAwait(false);

            Smtp newlyCreatedSmtp = newSmtpConfigCommandResponse.NewSmtp;

            // Validation runs on the merged configuration. A request that leaves a field empty is
            // therefore judged together with the stored values.
            ValidateSmtpConfigCommandResponse validateSmtpConfigCommandResponse = await _mediator.Send(
                new ValidateSmtpConfigCommandRequest
                {
                    SmtpConfig = newlyCreatedSmtp
                }, cancellationToken).ConfigureAwait(false);

            if (validateSmtpConfigCommandResponse.Result != ValidateSmtpConfigCommandResponse.ResultType.Success)
            {
                // The validator's own key and message are passed on, so the client sees the exact
                // rule that failed, while Result stays the general invalid value.
                return new UpdateSmtpConfigCommandResponse
                {
                    Result = UpdateSmtpConfigCommandResponse.ResultType.FailedSmtpConfigInvalid,
                    ResponseKey = validateSmtpConfigCommandResponse.ResponseKey,
                    ResponseMessage = validateSmtpConfigCommandResponse.ResponseMessage
                };
            }

            // A live test mail is sent only when the merged configuration is enabled. A disabled
            // configuration is saved after the static checks alone.
            if (newlyCreatedSmtp.IsSmtpEnabled)
            {
                // The test uses the e-mail address of the user who made the request as the
                // receiver.
                TestSmtpConfigCommandResponse testSmtpConfigCommandResponse = await _mediator.Send(
                    new TestSmtpConfigCommandRequest
                    {
                        SmtpConfig = newlyCreatedSmtp,
                        RequestUserEmail = request.RequestUserEmail
                    }, cancellationToken).ConfigureAwait(false);

                if (!testSmtpConfigCommandResponse.IsSmtpConfigValid)
                {
                    return new UpdateSmtpConfigCommandResponse
                    {
                        Result = UpdateSmtpConfigCommandResponse.ResultType.FailedSmtpConfigInvalid,
                        ResponseKey = UiLocalizationKey.Smtp.SmtpConfigInvalid,
                        ResponseMessage = UiLocalizationMessage.Smtp.SmtpConfigInvalid
                    };
                }
            }


            // The upsert is reached only after validation and, when enabled, the live test have
            // both passed.
            await _smtpProvider.Upsert(newlyCreatedSmtp, cancellationToken).ConfigureAwait(false);

            // Both the old and the new configuration are returned so that later pipeline steps can
            // compare them. These members are internal and are not marked as data members.
            return new UpdateSmtpConfigCommandResponse
            {
                Result = UpdateSmtpConfigCommandResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request",
                OldSmtpConfig = oldSmtpConfig,
                NewSmtpConfig = newlyCreatedSmtp
            };
        }
    }

    /// <summary>
    ///     Request that needs to be passed to <see cref="IUpdateSmtpConfigPipeline.Handle" /> to update the SMTP
    ///     configuration based on a Rest API request.
    /// </summary>
    [DataContract]
    public sealed class UpdateSmtpConfigCommandRequest : IRequest<UpdateSmtpConfigCommandResponse>
    {
        /// <summary>
        ///     The host of the SMTP server.
        /// </summary>
        /// <value>
        ///     A <see cref="string" /> which represents the host to be used for the SMTP configuration. Must be used along
        ///     with <see cref="Port" />. Defaults to <see langword="null" />.
        /// </value>
        [DataMember]
        public string Host { get; set; }

        /// <summary>
        ///     The port of the SMTP server.
        /// </summary>
        /// <value>
        ///     A <see cref="int"/> which represents the port to be used for the SMTP configuration. Must be used along
        ///     with <see cref="Host" />. Defaults to <see langword="null" />.
        /// </value>
        [DataMember]
        public int? Port { get; set; }

        /// <summary>
        ///     The base URL of the MetaDefender Core.
        /// </summary>
        /// <value>
        ///     A <see cref="string" /> which represents the base URL of the Metadefender to be
        ///     sent in the emailed link. Defaults to <see langword="null" />.
        /// </value>
        [DataMember]
        [System.ComponentModel.DataAnnotations.Url(ErrorMessage = "Please provide a valid url")]
        public string BaseUrl { get; set; }

        /// <summary>
        ///     The e-mail address used as the sender address in the emailed link.
        /// </summary>
        /// <value>
        ///     A <see cref="string" /> which represents the sender e-mail address to be
        ///     used in the emailed link. Defaults to <see langword="null" />.
        /// </value>
        [DataMember]
        [ShouldBeValidEmailAddressIfNotNull(ErrorMessage = "If not null, please provide a valid email address")]
        public string SenderAddress { get; set; }

        /// <summary>
        ///     The display name used as the sender.
        /// </summary>
        /// <value>
        ///     A <see cref="string" /> which represents the sender alias/name to be used as the sender.
        ///     Defaults to <see langword="null" />.
        /// </value>
        [DataMember]
        [System.ComponentModel.DataAnnotations.MaxLength(320, ErrorMessage = "The sender name cannot contain more than 320 characters")]
        public string SenderName { get; set; }

        /// <summary>
        ///     The SMTP domain needed for SMTP authentication.
        /// </summary>
        /// <value>
        ///     The domain to be provided for the SMTP authentication.
        ///     Defaults to <see langword="null" />.
        /// </value>
        [DataMember]
        public string Domain { get; set; }

        /// <summary>
        ///     The SMTP username needed for SMTP authentication.
        /// </summary>
        /// <value>
        ///     A <see cref="string" /> which represents the username used for authentication with the SMTP server.
        ///     Defaults to <see langword="null" />.
        /// </value>
        [DataMember]
        public string Username { get; set; }

        /// <summary>
        ///     The SMTP password needed for SMTP authentication.
        /// </summary>
        /// <value>
        ///     A <see cref="string" /> which represents the password used for authentication with the SMTP server.
        ///     Defaults to <see langword="null" />.
        /// </value>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        ///     The secure socket option the SMTP server.
        /// </summary>
        /// <value>
        ///     A <see cref="SecureSocketOption" /> which represents the secure socket option to be used for the SMTP
        ///     configuration.
        ///     Defaults to <see langword="null" />.
        /// </value>
        [DataMember]
        public SecureSocketOption? SecureSocketOption { get; set; }

        /// <summary>
        ///     The certificate validation flag for the TLS connection
        /// </summary>
        /// <value>
        ///     A <see cref="Boolean"/> that determines if the certificate validation should be ignored
        /// </value>
        [DataMember]
        public bool? IgnoreCertWarnings { get; set; }

        /// <summary>
        ///     If the SMTP configuration is enabled or not.
        /// </summary>
        /// <value>
        ///     A <see cref="bool" /> that determines if the SMTP configuration is enabled or not.
        ///     Defaults to <see langword="null" />.
        /// </value>
        [DataMember]
        public bool? IsSmtpEnabled { get; set; }

        /// <summary>
        ///     The e-mail address provided by the user who initiated this request. Needed to test the SMTP configuration.
        /// </summary>
        /// <value>
        ///     A <see cref="string" /> which represents the e-mail address to be used as the receiver of the test e-mail.
        ///     Defaults to <see langword="null" />.
        /// </value>
        [IgnoreDataMember]
        internal string RequestUserEmail { get; set; }
    }

    /// <summary>
    /// Internal mediator messages that pass a configuration between the update steps. They are not
    /// part of the REST contract.
    /// </summary>
    internal sealed class CreateSmtpConfigCommandRequest : IRequest<CreateSmtpConfigCommandResponse>
    {
        public Smtp OldSmtp { get; init; }

        public UpdateSmtpConfigCommandRequest UpdateSmtpConfigCommandRequest { get; init; }
    }

    internal sealed class ValidateSmtpConfigCommandRequest : IRequest<ValidateSmtpConfigCommandResponse>
    {
        public Smtp SmtpConfig { get; init; }
    }

    internal sealed class CreateSmtpConfigCommandResponse
    {
        internal Smtp NewSmtp { get; init; }
    }

    internal sealed class TestSmtpConfigCommandRequest : IRequest<TestSmtpConfigCommandResponse>
    {
        public Smtp SmtpConfig { get; init; }

        public string RequestUserEmail { get; init; }
    }

    internal sealed class TestSmtpConfigCommandResponse
    {
        public bool IsSmtpConfigValid { get; init; }
    }

    /// <summary>
    ///     Response returned and serialized from the request sent to <see cref="IUpdateSmtpConfigPipeline.Handle" />.
    /// </summary>
    [DataContract]
    public sealed class UpdateSmtpConfigCommandResponse : RestResponse
    {
        /// <summary>
        /// Result is internal, so it guides server-side handling and is not serialized.
        /// </summary>
        internal ResultType Result { get; init; }

        internal enum ResultType
        {
            Success,
            FailedSmtpConfigInvalid,
            FailedSmtpConfigNotFound
        }

        internal Smtp NewSmtpConfig { get; init; }

        internal Smtp OldSmtpConfig { get; init; }
    }

    internal sealed class ValidateSmtpConfigCommandResponse : RestResponse
    {
        public ResultType Result { get; init; }

        public enum ResultType
        {
            Success,
            FailedHostIsRequired,
            FailedPortIsRequired,
            FailedHostCannotBeNullIfPortHasValue,
            FailedUsernameCannotBeNullIfPasswordHasValue,
            FailedPasswordCannotBeNullIfUsernameHasValue,
            FailedDomainCannotHaveValueIfUsernameOrPasswordIsNotProvided
        }
    }
}
