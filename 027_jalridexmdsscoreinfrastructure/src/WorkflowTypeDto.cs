/*
 * Workflow template kind; Default is the zero value.
 */
namespace jalridex.mdss.core.infrastructure;

public enum WorkflowTypeDto
{
    Default, Basic
}
