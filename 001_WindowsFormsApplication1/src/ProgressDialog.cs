/*
 * A small progress form holding one progress bar that fills it. UpdateProgress moves calls from
 * worker threads onto the UI thread and clamps the value to 0..100.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    // Modeless progress box of the parameter transfers; UpdateProgress may be called from any thread.
    public class ProgressDialog : Form
    {
        private ProgressBar bar = new ProgressBar { Dock = DockStyle.Fill };

        public ProgressDialog()
        {
            Text = "Progress";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 28);
            Controls.Add(bar);
        }

        public void UpdateProgress(int percent)
        {
            // Updates are dropped before the handle exists, because BeginInvoke has no window to
            // post to, and after disposal, because the bar is gone.
            if (!IsHandleCreated || IsDisposed)
                return;
            if (InvokeRequired)
            {
                // Queues the same call on the UI thread without waiting, so the worker carries on
                // at once.
                BeginInvoke(new Action<int>(UpdateProgress), percent);
                return;
            }
            // ProgressBar.Value throws outside Minimum..Maximum (0..100 here), so the value is
            // clamped: 130 shows as 100 and -5 as 0.
            bar.Value = Math.Max(0, Math.Min(100, percent));
        }
    }
}
