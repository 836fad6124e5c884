/*
 * Runs a breakpoint search in the native CEMMIAPI library and reports its progress. Start stores
 * the file and line, enables a UI timer and starts a worker thread whose native search call runs
 * alongside the timer. Every five seconds the timer polls the percent, data position and busy
 * state into the shared fields and raises GetPercentage. When the search call returns, the worker
 * reads the final values, stops the timer and raises the event once more. ProcessPercentage and
 * IsBusy only return the last polled values, and ExitBreakPointSearch asks the native side to end
 * the search.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class O888800_BPHandler
    {
        private Thread m_ThrdBreakPoint;
        private System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();

        private string m_SearchFile = "";
        private int m_SearchLineNo;

        private int m_SearchPercent;
        private int m_IsBusy;
        /// <summary>
        /// Stays -1 until a timer poll or the end of the search stores a position read from the
        /// native library.
        /// </summary>
        private int m_SearchFileDataPosition = -1;

        [DllImport("CEMMIAPI.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int CEMMI_BreakPointSearch(string FileName, int lineNo);
        [DllImport("CEMMIAPI.dll", SetLastError = true)]
        public static extern int CEMMI_BreakPointSearchPercent();
        [DllImport("CEMMIAPI.dll", SetLastError = true)]
        public static extern int CEMMI_BreakPointIsBusy();
        [DllImport("CEMMIAPI.dll", SetLastError = true)]
        public static extern void CEMMI_ExitBreakPointSearch();
        [DllImport("CEMMIAPI.dll", SetLastError = true)]
        public static extern int CEMMI_GetBreakPointSearchDataPosition();

        public delegate void GetPercentageHandler(int Percentage, int SearchFileDataPosition);
        private GetPercentageHandler onGetPercentage;
        /// <summary>
        /// Handlers receive the percent and the data position. They run on the UI thread for timer
        /// ticks and on the worker thread for the final report.
        /// </summary>
        public event GetPercentageHandler GetPercentage
        {
            add
            {
                onGetPercentage += value;
            }
            remove
            {
                onGetPercentage -= value;
            }
        }

        public O888800_BPHandler()
        {
            m_timer.Tick += new EventHandler(m_timer_Tick);
            // Poll period in milliseconds: while the search runs, progress is reported at most
            // every five seconds.
            m_timer.Interval = 5000;
        }

        public void Start(string FilePath, int LineNo)
        {
            m_SearchFile = FilePath;
            m_SearchLineNo = LineNo;

            // Polling starts before the worker thread, so progress is reported while the native
            // search call is still running.
            m_timer.Enabled = true;

            m_ThrdBreakPoint = new Thread(new ThreadStart(BreakPointSearch));
            m_ThrdBreakPoint.Priority = ThreadPriority.AboveNormal;
            m_ThrdBreakPoint.Start();
        }

        public void ExitBreakPointSearch()
        {
            try
            {
                CEMMI_ExitBreakPointSearch();
            }
            catch
            {
            }
        }

        public int ProcessPercentage()
        {
            return m_SearchPercent;
        }

        public int IsBusy()
        {
            return m_IsBusy;
        }

        private void BreakPointSearch()
        {
            try
            {
                CEMMI_BreakPointSearch(m_SearchFile, m_SearchLineNo);

                m_SearchPercent = CEMMI_BreakPointSearchPercent();
                m_SearchFileDataPosition = CEMMI_GetBreakPointSearchDataPosition();
                m_IsBusy = CEMMI_BreakPointIsBusy();
                m_timer.Enabled = false;

                if (onGetPercentage != null)
                {
                    onGetPercentage(m_SearchPercent, m_SearchFileDataPosition);
                }

                m_ThrdBreakPoint.Abort();
            }
            catch
            {
                // On any failure the shared values are reset, so IsBusy and ProcessPercentage read
                // 0; the data position keeps its last value.
                m_timer.Enabled = false;
                m_SearchPercent = 0;
                m_IsBusy = 0;
                m_ThrdBreakPoint.Abort();
            }
        }

        private void m_timer_Tick(object sender, EventArgs e)
        {
            try
            {
                m_SearchPercent = CEMMI_BreakPointSearchPercent();
                m_SearchFileDataPosition = CEMMI_GetBreakPointSearchDataPosition();

                m_IsBusy = CEMMI_BreakPointIsBusy();

                if (onGetPercentage != null)
                {
                    onGetPercentage(m_SearchPercent, m_SearchFileDataPosition);
                }
            }
            catch
            {
                // A failed poll resets percent and busy to 0 and raises no event for this tick.
                m_SearchPercent = 0;
                m_IsBusy = 0;
            }
        }
    }
}
