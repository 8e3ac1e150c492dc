/*
 * Names three object states, Original, CdrOriginal and CdrSanitized, numbered 0 to 2.
 */
namespace jalridex.mdss.core.infrastructure;

public enum CdrObjectState
{
    Original,
    CdrOriginal,
    CdrSanitized
}
