/*
 * Converts an exception thrown during Box validation into a StorageValidationResult.
 */
using System;

namespace jalridex.mdcs.api.gateway
{
    public interface IBoxValidatorErrorHelper
    {
        StorageValidationResult HandleValidatorError(Exception e);
    }
}
