/*
 * Sanitization outcome for a file: whether it was sanitized and moved, how the original is
 * handled, the sanitized copy and its decrypt status.
 */
namespace jalridex.mdcs.models
{
    public sealed class DeepCdr
    {
        public bool IsSanitized { get; set; }
        public bool HasSanitizedFileBeenMoved { get; set; }
        public DeepCdrOriginalFileHandlingType DeepCdrOriginalFileHandlingType { get; set; }
        public FileBase SanitizedFile { get; set; }
        public DecryptStatus DecryptStatus { get; set; }
    }
}
