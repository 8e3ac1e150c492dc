/*
 * Relays progress to subscribers. Upload progress, which can only be triggered from inside this
 * library, passes on the caller's sender and args unchanged. Scanning progress wraps the
 * percentage in ProgressHandlerArgs, with this handler as the sender. Firing an event that has no
 * subscribers does nothing.
 */
using System;

namespace jalridex.mdcs.common
{
    public sealed class ProgressHandlerArgs : EventArgs
    {
        public int Percentage { get; internal set; }
    }

    public sealed class ProgressHandler
    {
        public event EventHandler UploadProgressEventHandler;
        public event EventHandler<ProgressHandlerArgs> ScanningProgressEventHandler;

        internal void TriggerUploadProgress(object s, EventArgs e)
        {
            OnUploadProgress(s, e);
        }

        public void TriggerScanningProgress(int percentage)
        {
            OnScanningProgress(this, percentage);
        }

        private void OnUploadProgress(object s, EventArgs e)
        {
            UploadProgressEventHandler?.Invoke(s, e);
        }

        private void OnScanningProgress(object s, int percentage)
        {
            ScanningProgressEventHandler?.Invoke(s, new ProgressHandlerArgs { Percentage = percentage });
        }
    }
}
