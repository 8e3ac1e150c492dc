/*
 * Describes the outcome of an asynchronous request as a result category with a key and a message.
 * The class and its nested enum are marked [Serializable].
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.eventbus.common
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
    public class AsyncResponse
    {
        [Serializable]
        public enum ResultType
        {
            /// <summary>
            /// Success is the first member and so has the value 0. A new AsyncResponse whose Result
            /// is never set therefore reports Success.
            /// </summary>
            Success, 
            Error, 
            InternalError,
            NotFound
        }

        public ResultType Result { get; set; }
        public string ResponseKey { get; set; }
        public string ResponseMessage { get; set; }
    }
    
}
