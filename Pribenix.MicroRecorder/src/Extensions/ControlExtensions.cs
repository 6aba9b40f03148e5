using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace Pribenix.MicroRecorder.Extensions {
    public static  class ControlExtensions {
        public static void SafeDeteleFile(string filePath) {
            if (!File.Exists(filePath)) {
                return;
            }
            // Blocks the calling thread until the file can be opened exclusively.
            while (!IsFileReady(filePath)) {
                Thread.Sleep(200);
            }
            File.Delete(filePath);
        }



        public static bool IsFileReady(string sFilename) {
            try {
                // FileShare.None makes the open fail while any other handle is still held, which
                // is how readiness is detected.
                using (FileStream inputStream = File.Open(sFilename, FileMode.Open, FileAccess.Read, FileShare.None)) {
                    // An empty file is ready too.
                    return true;
                }
            } catch (Exception) {
                return false;
            }
        }

        public static void DoInvoke(this Control ctrl, Action a) {
            try {
                var action = new EventHandler((sender, args) => { a(); });
                // Quietly skips controls without a live window handle, since Invoke would throw on
                // them.
                if (ctrl == null || ctrl.IsDisposed || ctrl.Disposing || !ctrl.IsHandleCreated) { return; }
                // If we're on a ThreadPool thread and have an invoke target (an ancestor control exists and has is not disposed)
                if (ctrl.InvokeRequired) {
                    if (ctrl.IsDisposed || ctrl.Disposing) return;
                    // Invoke is synchronous, so the caller waits until the UI thread has run the
                    // action.
                    ctrl.Invoke(action);
                } else {
                    a();
                }
            } catch (Exception) {
            }
        }
    }

}
