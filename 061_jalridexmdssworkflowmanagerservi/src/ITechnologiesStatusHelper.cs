/*
 * Folds a list of technology statuses, in entity or DTO form, into one status, and lists
 * technology names that differ between a workflow and a scan instance.
 */
using System.Collections.Generic;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal interface ITechnologiesStatusHelper
{
    TechnologyStatus AggregateStatus(IList<TechnologyStatus> statuses);
    TechnologyStatusDto AggregateStatus(IList<TechnologyStatusDto> statuses);
    IEnumerable<string> GetMismatchedTechnologies(
        WorkflowSupportedTechnologiesDto workflowTechnologies,
        WorkflowSupportedTechnologiesDto instanceTechnologies);
}
