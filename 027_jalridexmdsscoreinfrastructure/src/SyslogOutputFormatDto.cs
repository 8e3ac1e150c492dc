/*
 * Serializable counterpart of SyslogOutputFormat, with the same single value.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public enum SyslogOutputFormatDto
{ 
    RFC5424 
}
