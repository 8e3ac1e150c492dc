/*
 * Shape of the JSON reply parsed in the MdCloud path; only SanitizedFilePath is read.
 */
using System;

namespace jalridex.mdss.remediations;

[Serializable]
internal sealed class SanitizedMdCloudResult
{
    public string SanitizedFilePath { get; set; }
}
