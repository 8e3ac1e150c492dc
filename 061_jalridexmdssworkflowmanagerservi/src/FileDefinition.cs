/*
 * Data holders for a workflow's file blocking settings: a fixed blocking strategy paired with two
 * switches for treating files with sensitive data or with vulnerabilities as blocked.
 */
using jalridex.mdss.core.infrastructure;
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class FileDefinition
{
    public required FileBlockingStrategy BlockingStrategy { get; init; }

    public required ConfigurableBlockingStrategy ConfigurableBlockingStrategy { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class ConfigurableBlockingStrategy
{
    public bool ShouldTreatFilesWithSensitiveDataAsBlocked { get; set; }

    public bool ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; set; }
}
