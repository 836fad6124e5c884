/*
 * Runs frmSB as the application and keeps the arguments so that SB_SignalStarted can later report
 * the launch number.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObmeTec
{
    static class Program
    {
        static string[] m_Args;

        // Started from HKLM\init, the argument is the launch number that SignalStarted reports.
        [DllImport("coredll.dll")]
        static extern void SignalStarted(uint dwLaunchNumber);

        [DllImport("coredll.dll")]
        public static extern short GetAsyncKeyState(int vKey);

        [STAThread]
        static void Main(string[] args)
        {
            m_Args = args;
            Application.Run(new frmSB());
        }

        public static void SB_SignalStarted()
        {
            uint nLaunch;
            // Nothing is signalled without arguments or when the first one is not an unsigned
            // number, e.g. "50" signals 50 but "abc" signals nothing.
            if (m_Args != null && m_Args.Length > 0 && uint.TryParse(m_Args[0], out nLaunch))
                SignalStarted(nLaunch);
        }
    }
}
