/*
 * Handles the MediatR validate-storage command. It asks the validator factory for a validator
 * matched to the request's storage and returns that validator's test result unchanged.
 */
namespace jalridex.mdcs.api.gateway;

using MediatR;

using jalridex.mdcs.common;

using System;
using System.Threading;
using System.Threading.Tasks;

internal sealed class ValidateStorageCommandHandler : IRequestHandler<ValidateStorageCommandRequest, StorageValidationResult>
{
    private readonly IStorageValidatorFactory _storageValidatorFactory;

    public ValidateStorageCommandHandler(IStorageValidatorFactory storageValidatorFactory)
    {
        _storageValidatorFactory = storageValidatorFactory ?? throw new ArgumentNullException(nameof(storageValidatorFactory));
    }

    /// <inheritdoc cref="IRequestHandler{TRequest, TResponse}.Handle(TRequest, CancellationToken)"/>
    public async Task<StorageValidationResult> Handle(ValidateStorageCommandRequest request, CancellationToken cancellationToken = default)
    {
        // Checking cancellation here means a cancelled request never creates a validator.
        cancellationToken.ThrowIfCancellationRequested();
        // The factory picks the validator from the storage itself, so this handler has no
        // per-vendor logic.
        var storageValidator = _storageValidatorFactory.CreateStorageValidator(request.Storage);

        var result = await storageValidator.TestIfStorageIsValid(cancellationToken)
            .ConfigureAwait(false);

        return result;
    }
}
