/*
 * Base for API responses. It serializes a key, a message and optional message parameters, and
 * keeps an internal Success or Error outcome; Success and Error build instances with fixed keys
 * and messages.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public class RestResponse
    {
        #region Properties
        /// <summary>
        /// Each access returns a new object, so a caller that changes its fields does not alter
        /// what later callers receive.
        /// </summary>
        internal static RestResponse Success => new RestResponse { Result = ResultType.Success, ResponseKey = "REST_API_MSG_SUCCESS", ResponseMessage = "Successful request" };

        internal static RestResponse Error => new RestResponse { Result = ResultType.Error, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "An error occurred" };

        internal ResultType Result { get; init; }

        [DataMember]
        public string ResponseKey { get; set; }

        [DataMember]
        public string ResponseMessage { get; set; }

        [DataMember]
        public Dictionary<string, string> ResponseMessageParams { get; set; }
        #endregion

        #region Public enums
        internal enum ResultType
        {
            Success,

            Error
        }
        #endregion
    }
}
