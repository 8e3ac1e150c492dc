/*
 * Chooses the long or short Box retry policy from a flag set at construction. Both policies get
 * the same list of status codes that are not retried.
 */
using System.Collections.Generic;
using System.Net;

namespace jalridex.mdcs.box
{
    public sealed class BoxRetryPolicyFactory : IBoxRetryPolicyFactory
    {
        /// <summary>
        /// BoxException errors with these statuses go straight to the caller; other statuses, such
        /// as 429 or 5xx, are retried.
        /// </summary>
        private static readonly List<HttpStatusCode> IgnoredErrorCodeOnRetry = new()
        {
            HttpStatusCode.BadRequest,
            HttpStatusCode.Unauthorized,
            HttpStatusCode.Forbidden,
            HttpStatusCode.NotFound,
            HttpStatusCode.MethodNotAllowed,
            HttpStatusCode.Conflict,
            HttpStatusCode.Gone,
            HttpStatusCode.LengthRequired,
            HttpStatusCode.PreconditionFailed,
            HttpStatusCode.RequestEntityTooLarge,
            HttpStatusCode.UnsupportedMediaType
        };

        private readonly bool _isServiceRequest;

        /// <summary>
        /// Defaults to false, which selects the short policy.
        /// </summary>
        public BoxRetryPolicyFactory(bool isServiceRequest = false)
        {
            _isServiceRequest = isServiceRequest;
        }

        public Polly.IAsyncPolicy CreateBoxRetryPolicy()
        {
            // Each call builds a new policy and reads the environment variables again, so changes
            // take effect for policies created later.
            return _isServiceRequest ? CreateLongExponentialRetryPolicy() : CreateExponentialShortRetryPolicy();
        }

        private static Polly.IAsyncPolicy CreateLongExponentialRetryPolicy()
        {
            return new BoxLongRetryPolicy().CreateRetryPolicy(IgnoredErrorCodeOnRetry);
        }

        private static Polly.IAsyncPolicy CreateExponentialShortRetryPolicy()
        {
            return new BoxShortRetryPolicy().CreateRetryPolicy(IgnoredErrorCodeOnRetry);
        }
    }
}
