/*
 * Models a scan engine connection from a Legacy212 config; the upgrade copies it field by field
 * into MetaDefenderCoreLegacy213.
 */
using System;
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class MetaDefenderCoreLegacy212
    {
        [DataMember] public string Id { get; set; }

        [DataMember]
        public string Url
        {
            get => _url;
            init => _url = NormalizeMetaDefenderUrl(value);
        }

        [DataMember]
        public string Ip { get; set; }

        [DataMember] public string ApiKey { get; init; }

        [DataMember] public TimeSpan Timeout { get; init; }

        [DataMember] public string UserAgent { get; init; }

        [DataMember] public string WorkflowRule { get; init; }

        /// <summary>
        /// Null or whitespace becomes an empty string; anything else is lower-cased and given one
        /// trailing slash if it lacks one. Example: "ABC/X" becomes "abc/x/", and "abc/" stays
        /// "abc/".
        /// </summary>
        private static string NormalizeMetaDefenderUrl(string metaDefenderUrl)
        {
            if (string.IsNullOrWhiteSpace(metaDefenderUrl))
                return string.Empty;

            return !metaDefenderUrl.EndsWith("/", StringComparison.Ordinal)
                ? metaDefenderUrl.ToLower() + "/"
                : metaDefenderUrl.ToLower();
        }

        private readonly string _url;
    }
}
