/*
 * Builds a handlers manager bound to one specific file and workflow.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;
internal interface IRemediationHandlerManagerFactory
{
    public IRemediationHandlersManager Create(FileDto file, WorkflowDto workflowDto);
}
