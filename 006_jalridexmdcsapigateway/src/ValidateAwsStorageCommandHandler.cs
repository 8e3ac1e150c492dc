/*
 * Runs the storage validation for an AWS SDK storage. After a cancellation check, Handle casts
 * request.Storage to AwsSdkStorage, asks IStorageValidatorFactory for an AWS SDK validator and
 * returns its TestIfStorageIsValid result unchanged.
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
    internal sealed class ValidateAwsStorageCommandHandler : IRequestHandler<ValidateAwsStorageCommandRequest, StorageValidationResult>
    {
        private readonly IStorageValidatorFactory _storageValidatorFactory;

        public ValidateAwsStorageCommandHandler(IStorageValidatorFactory storageValidatorFactory) =>
            _storageValidatorFactory = storageValidatorFactory ?? throw new ArgumentNullException(nameof(storageValidatorFactory));

        public async Task<StorageValidationResult> Handle(ValidateAwsStorageCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The cast throws InvalidCastException if the request carries another storage type.
            // Unlike the other storage kinds, the token is also handed to the factory here.
            IStorageValidator validator = _storageValidatorFactory.CreateAwsSdkValidator((AwsSdkStorage) request.Storage, cancellationToken);

            StorageValidationResult result = await validator.TestIfStorageIsValid(cancellationToken).ConfigureAwait(false);

            return result;
        }
    }
}
