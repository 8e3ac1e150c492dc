/*
 * Validates and saves the SSO configuration. Handle returns the validator's response unchanged
 * when it is not Success. Otherwise it loads the first stored configuration or creates one with a
 * new GUID id, overwrites every field from the request, encrypts a non-blank client secret to
 * Base64 with AES, and upserts the record. The response carries the saved configuration, with the
 * secret in its encrypted form.
 */
using MediatR;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdcs.common;

namespace jalridex.mdss.singlesignon;

public class UpdateSsoConfigCommandHandler : IRequestHandler<UpdateSsoConfigCommandRequest, UpdateSsoConfigCommandResponse>
{
    private readonly ISsoConfigProvider _ssoConfigProvider;
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly ISsoConfigValidator _ssoConfigValidator;

    public UpdateSsoConfigCommandHandler(ISsoConfigProvider ssoConfigProvider, IManagedAesFactory managedAesFactory, ISsoConfigValidator ssoConfigValidator)
    {
        _ssoConfigProvider = ssoConfigProvider ?? throw new ArgumentNullException(nameof(ssoConfigProvider));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _ssoConfigValidator = ssoConfigValidator ?? throw new ArgumentNullException(nameof(ssoConfigValidator));
    }

    public async Task<UpdateSsoConfigCommandResponse> Handle(UpdateSsoConfigCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var validationResult = await _ssoConfigValidator.Validate(request, cancellationToken).ConfigureAwait(false);
        if (validationResult.Result != UpdateSsoConfigCommandResponse.ResultType.Success)
        {
            return validationResult;
        }

        // Only one record is kept: a new id is created only when none exists, so later saves
        // overwrite the same record.
        var ssoConfigDb = await _ssoConfigProvider.GetFirst(cancellationToken).ConfigureAwait(false) ?? new SsoConfig { Id = Guid.NewGuid().ToString() };

        ssoConfigDb.ClientId = request.ClientId;
        // A null, empty or whitespace secret is stored as given, without encryption, and replaces
        // any earlier secret.
        ssoConfigDb.ClientSecret = !string.IsNullOrWhiteSpace(request.ClientSecret)
            ? _managedAesFactory.CreateManagedAes().EncryptUtf8ToBase64(request.ClientSecret)
            : request.ClientSecret;
        ssoConfigDb.Authority = request.Authority;
        ssoConfigDb.BaseUrl = request.BaseUrl;
        ssoConfigDb.IsEnabled = request.IsEnabled;
        // The integer values are cast directly to the enums.
        ssoConfigDb.SsoType = (SingleSignOnType)request.SsoType;
        ssoConfigDb.SsoProvider = (SingleSignOnProvider)request.SsoProvider;

        await _ssoConfigProvider.Upsert(ssoConfigDb, cancellationToken).ConfigureAwait(false);
        return new UpdateSsoConfigCommandResponse
        {
            Result = Response.ResultType.Success,
            SsoConfig = ssoConfigDb,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }
}
