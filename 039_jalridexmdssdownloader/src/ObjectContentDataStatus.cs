/*
 * Two-state status: Failed and Invalid alias Error (0), while Success and READY alias Valid (1).
 */
namespace jalridex.mdss.downloader
{
    public enum ObjectContentDataStatus
    {
        Error = 0,
        Valid = 1,
        Failed = Error, Invalid = Error, Success = Valid, READY = Valid
    }
}
