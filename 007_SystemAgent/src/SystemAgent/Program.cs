/*
 * Starts the agent as a single instance: a named mutex makes a second copy exit at once, the
 * cursor is hidden, and frmSA either runs the message loop or, when arguments are given, is only
 * constructed and then disposed.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Calleno.MMICommon;

namespace SystemAgent
{
	static class Program
	{
		const int ERROR_ALREADY_EXISTS = 183;
		[DllImport("coredll.dll", SetLastError = true)]
		static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

		[DllImport("coredll.dll", SetLastError = true)]
		static extern int ReleaseMutex(IntPtr hMutex);

		/// <summary>
		/// 應用程式的主要進入點。
		/// </summary>
		[MTAThread]
		static void Main(string[] args)
		{
			IntPtr hMutex = CreateMutex(IntPtr.Zero, true, "SA");
			if (Marshal.GetLastWin32Error() == ERROR_ALREADY_EXISTS)
			{
				// my app is already running
				ReleaseMutex(hMutex);
				return;
			}

			WinApi.ShowCursor(false);

			if (args.Length > 0)
			{
				frmSA FrmSA = new frmSA(args);
				FrmSA.Dispose();
				FrmSA = null;
			}
			else
				Application.Run(new frmSA());

			ReleaseMutex(hMutex);
		}
	}
}
