/*
 * Runs the storage validation for a Box storage. After a cancellation check, Handle casts
 * request.Storage to BoxStorage, obtains a Box validator from IStorageValidatorFactory and returns
 * the TestIfStorageIsValid result without changing it.
 */
using JetBrains.Annotations;
using MediatR;
using jalridex.mdcs.models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    [UsedImplicitly]
    internal sealed class ValidateBoxStorageCommandHandler : IRequestHandler<ValidateBoxStorageCommandRequest, StorageValidationResult>
    {
        private readonly IStorageValidatorFactory _storageValidatorFactory;

        public ValidateBoxStorageCommandHandler(IStorageValidatorFactory storageValidatorFactory) =>
            _storageValidatorFactory = storageValidatorFactory ?? throw new ArgumentNullException(nameof(storageValidatorFactory));

        public async Task<StorageValidationResult> Handle(ValidateBoxStorageCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A storage of any other type makes this cast throw InvalidCastException. The
            // cancellation token is used only by the validation call.
            IStorageValidator validator = _storageValidatorFactory.CreateBoxValidator((BoxStorage) request.Storage);

            StorageValidationResult result = await validator.TestIfStorageIsValid(cancellationToken).ConfigureAwait(false);

            return result;
        }
    }
}
