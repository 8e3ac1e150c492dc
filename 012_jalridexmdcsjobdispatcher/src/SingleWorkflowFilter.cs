/*
 * Selection criteria for one workflow: an id plus two nullable flags that can stay unset.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.job.dispatcher
{
    [Serializable]
    public sealed class SingleWorkflowFilter
    {
        public string WorkflowId { get; set; }
        public bool? ShouldGetDefault { get; set; }

        public bool? ShouldGetFirst { get; set; }
    }
}
