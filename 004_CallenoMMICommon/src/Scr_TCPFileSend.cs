/*
 * Progress screen that runs one file upload through FileSend and reports progress from a
 * one-second timer. DoTransfer starts the send and creates the timer. Each tick copies total and
 * current progress into the base class and repaints on the UI thread. The Stopped event disposes
 * the timer and calls Finished with the outcome. TimerMutex serialises these steps, so a tick
 * never races the timer's creation or disposal.
 */
using System;
using System.Threading;
using static Calleno.OpenCNC.OcApiTCP;

namespace Calleno.MMICommon
{
    public class Scr_TCPFileSend : Scr_Progress<TFileTransferParameter>
    {
        private FileSend Fp;

        private Timer ProgressUpdateTimer;
        /// <summary>
        /// Shared by DoTransfer, the tick callback and the stop handler, which may run on different
        /// threads.
        /// </summary>
        private Mutex TimerMutex;

        private delegate void SafeRefreshCallback();

        public Scr_TCPFileSend()
            : base()
        {
            this.Fp = new FileSend();
            this.Fp.Stopped += new FileSendStoppedEventHandler(this.TransferStoppedEvent);

            this.TimerMutex = new Mutex();
        }
        /// <summary>
        /// The finalizer releases the FileSend instance.
        /// </summary>
        ~Scr_TCPFileSend()
        {
            this.Fp.Dispose();
        }

        private void SafeRefresh()
        {
            // Ticks arrive on a thread-pool thread, so Refresh is re-invoked on the control's
            // thread and the tick waits for it.
            if (this.InvokeRequired)
            {
                SafeRefreshCallback d = new SafeRefreshCallback(SafeRefresh);
                this.Invoke(d, new object[] { });
            }
            else
            {
                this.Refresh();
            }
        }
        private void ProgressUpdateTimer_Elapsed(Object sender)
        {
            TimerMutex.WaitOne();
            // A null timer means the transfer already stopped, so progress is no longer copied.
            if (ProgressUpdateTimer != null)
            {
                TotalProgress = Fp.TotalProgress();
                CurrentProgress = Fp.CurrentProgress();
                SafeRefresh();
            }
            TimerMutex.ReleaseMutex();
        }

        protected override bool DoTransfer(TFileTransferParameter File, ref string ItemName, ref uint ItemSize)
        {
            // Held until the timer exists: a transfer that ends at once waits here in the stop handler.
            TimerMutex.WaitOne();
            if (Fp.Start(File.LocalFileName, File.DestFileName))
            {
                // The item size is read from TotalProgress once the send has started.
                ItemSize = Fp.TotalProgress();
                ItemName = File.LocalFileName;
                // Fires at once (due time 0), then every 1000 ms.
                ProgressUpdateTimer = new Timer(new TimerCallback(this.ProgressUpdateTimer_Elapsed), null, 0, 1000);
                TimerMutex.ReleaseMutex();
                return true;
            }
            else
            {
                TimerMutex.ReleaseMutex();
                // A failed start clears the outputs and creates no timer.
                ItemSize = 0;
                ItemName = "";
                return false;
            }
        }

        protected override void TerminateTransfer()
        {

        }

        public void TransferStoppedEvent(FileSend Sender, TErrorCode ErrorNO)
        {
            TimerMutex.WaitOne();
            // The timer can be absent, for instance when no successful start created one, so
            // disposal is skipped then.
            if (ProgressUpdateTimer != null)
                ProgressUpdateTimer.Dispose();
            ProgressUpdateTimer = null;
            TimerMutex.ReleaseMutex();

            // Runs outside the lock; success only for FTP_OK.
            Finished(ErrorNO == TErrorCode.FTP_OK);
        }
    }
}
