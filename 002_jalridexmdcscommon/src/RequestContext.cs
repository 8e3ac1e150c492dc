/*
 * Converts an operation key and a data string into a Polly Context. Placeholder text replaces
 * either value when it is null, so the context always has a key and an entry under ContextDataKey.
 */
using System.Collections.Generic;
using Polly;

namespace jalridex.mdcs.common
{
    public sealed class RequestContext
    {
        public string OperationKey { get; init; }
        public string Data { get; init; }
        public const string ContextDataKey = "ContextData";
        
        public Context ToPollyContext()
        {
            var context = new Context(OperationKey ?? "NoOperationKey",
                new Dictionary<string, object>
                {
                    { ContextDataKey, Data ?? "NoContextData" }
                });

            return context;
        }
    }
}
