/*
 * Gathers P/Invoke declarations for Windows CE system libraries, mostly coredll, together with the
 * constants and struct layouts they need. They cover local memory, the clock, file search,
 * windows, keyboard and mouse input, processes, power, fonts and storage partitions. Only two
 * members hold managed logic: UartWriteLine formats a line and sends it to the kernel debug
 * output, and ChooseColor turns the native colour picker's result into a Color. Handles returned
 * by the Find and Open calls belong to the caller and must be released with the matching close
 * call.
 */
using System;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;

namespace Calleno.MMICommon
{
    public class WinApi
    {
        /// <summary>
        /// LocalAlloc flags; LPTR combines LMEM_FIXED and LMEM_ZEROINIT (0x0000 | 0x0040 = 0x0040),
        /// giving fixed, zero-filled memory.
        /// </summary>
        public const uint LMEM_FIXED = (uint)0x0000;
        public const uint LMEM_MOVEABLE = (uint)0x0002;
        public const uint LMEM_ZEROINIT = (uint)0x0040;
        public const uint LPTR = (uint)(LMEM_FIXED | LMEM_ZEROINIT);

        /// <summary>
        /// Returns IntPtr.Zero on failure; memory from LocalAlloc or LocalReAlloc is released with
        /// LocalFree.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr LocalAlloc(uint uFlags, int uBytes);

        [DllImport("coredll.dll")]
        public static extern IntPtr LocalFree(IntPtr hMem);

        [DllImport("coredll.dll")]
        public static extern IntPtr LocalReAlloc(IntPtr hMem, int uBytes, uint uFlags);

        /// <summary>
        /// Takes the SystemTime as a raw pointer, so the caller must first place the 16-byte struct
        /// in unmanaged memory, for example with LocalAlloc. The 64-bit result lands in lpFileTime.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int SystemTimeToFileTime(IntPtr lpSystemTime, ref long lpFileTime);

        /// <summary>
        /// Two signed 32-bit halves of a 64-bit count of 100-nanosecond intervals. Combine them as
        /// ((long)dwHighDateTime &lt;&lt; 32) | (uint)dwLowDateTime so a negative low half does not
        /// spread its sign.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FILETIME
        {
            public int dwLowDateTime;
            public int dwHighDateTime;
        }

        /// <summary>
        /// Field order and 16-bit sizes follow the Win32 SYSTEMTIME layout; wMonth runs from 1 to
        /// 12 and wDayOfWeek from 0 (Sunday) to 6.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SystemTime
        {
            public short wYear;
            public short wMonth;
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        }

        /// <summary>
        /// Both return false on failure, and because of SetLastError the error code is then
        /// available through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("Coredll.dll", SetLastError = true)]
        public static extern bool GetLocalTime(ref SystemTime lpSystemTime);

        [DllImport("Coredll.dll", SetLastError = true)]
        public static extern bool SetLocalTime(ref SystemTime lpSystemTime);

        /// <summary>
        /// Bound to the Unicode FindFirstFileW entry point. A failed search returns
        /// INVALID_HANDLE_VALUE (-1) rather than IntPtr.Zero, and a valid handle must be closed
        /// with FindClose.
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "FindFirstFileW", SetLastError = true)]
        public static extern IntPtr FindFirstFile(string lpFileName, ref WIN32_FIND_DATA lpFindFileData);

        [DllImport("Coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool FindClose(IntPtr hFindFile);

        /// <summary>
        /// Names are marshalled inline as fixed 260- and 14-character buffers; the full file size
        /// is ((ulong)nFileSizeHigh &lt;&lt; 32) | nFileSizeLow.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public struct WIN32_FIND_DATA
        {
            public uint dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        /// <summary>
        /// Fills MemoryStatus with current figures; MemoryLoad is a percentage from 0 to 100 and
        /// the other fields are byte counts.
        /// </summary>
        [DllImport("Coredll.dll")]
        public static extern void GlobalMemoryStatus(out MemoryStatus status);

        public struct MemoryStatus
        {
            public UInt32 Length;
            public UInt32 MemoryLoad;
            public UInt32 TotalPhysical;
            public UInt32 AvailablePhysical;
            public UInt32 TotalPageFile;
            public UInt32 AvailablePageFile;
            public UInt32 TotalVirtual;
            public UInt32 AvailableVirtual;
        }

        /// <summary>
        /// Negative indices accepted by GetWindowLong and SetWindowLong; GWL_STYLE and GWL_EXSTYLE
        /// select the style bits below.
        /// </summary>
        public const int GWL_WNDPROC = -4;
        public const int GWL_HINSTANCE = -6;
        public const int GWL_HWNDPARENT = -8;
        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;
        public const int GWL_USERDATA = -21;
        public const int GWL_ID = (-12);

        /// <summary>
        /// Window style bits for CreateWindowEx and GWL_STYLE; WS_CAPTION contains the WS_BORDER
        /// bit, since 0x00C00000 &amp; 0x00800000 is nonzero.
        /// </summary>
        public const uint WS_POPUP = 0x80000000;
        public const uint WS_BORDER = 0x00800000;
        public const uint WS_CHILD = 0x40000000;
        public const uint WS_VISIBLE = 0x10000000;
        public const uint WS_CAPTION = 0x00C00000;

        /// <summary>
        /// Sending WM_FONTCHANGE to HWND_BROADCAST tells all top-level windows that the fonts
        /// changed. HWND_BROADCAST must be converted to IntPtr for SendMessage.
        /// </summary>
        public const uint HWND_BROADCAST = 0xffff;
        public const int WM_FONTCHANGE = 0x001D;

        /// <summary>
        /// Relation codes for GetWindow; to walk siblings, start with GW_HWNDFIRST and repeat
        /// GW_HWNDNEXT until IntPtr.Zero comes back.
        /// </summary>
        public const int GW_HWNDFIRST = 0;
        public const int GW_HWNDLAST = 1;
        public const int GW_HWNDNEXT = 2;
        public const int GW_HWNDPREV = 3;
        public const int GW_OWNER = 4;
        public const int GW_CHILD = 5;

        [DllImport("coredll.dll")]
        public static extern IntPtr GetWindow(IntPtr hwnd, int wCmd);

        /// <summary>
        /// The StringBuilder needs a capacity of at least cch characters; the return value is the
        /// number of characters copied, 0 for no text or failure.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "GetWindowTextW")]
        public static extern int GetWindowText(
            IntPtr hwnd,
            System.Text.StringBuilder sb,
            int cch);

        [DllImport("coredll.dll", EntryPoint = "FindWindowW")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// hMenu and hInstance are declared as int, so callers pass plain numbers there.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "CreateWindowExW")]
        public static extern IntPtr CreateWindowEx(
            int dwExStyle,
            String ClassName,
            String WindowName,
            uint dwStyle,
            int X,
            int Y,
            int nWidth,
            int nHeight,
            IntPtr hParent,
            int hMenu,
            int hInstance,
            IntPtr lpParam);

        [DllImport("coredll.dll")]
        public static extern int SetWindowPos(
            IntPtr hWnd,           // window handle
            IntPtr hWndInsertAfter, // placement-order handle
            int X,          // horizontal position
            int Y,          // vertical position
            int cx,         // width
            int cy,         // height
            uint uFlags);   // window positioning flags

        [DllImport("coredll.dll", EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr WParam, IntPtr LParam);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// A keystroke is sent as one keybd_event call without KEYEVENTF_KEYUP and a second call
        /// with it.
        /// </summary>
        public const int KEYEVENTF_EXTENDEDKEY = 0x0001;
        public const int KEYEVENTF_KEYUP = 0x0002;

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern void keybd_event(int bVk, int bScan, int dwFlags, int dwExtraInfo);

        [DllImport("coredll.dll")]
        public static extern int SetForegroundWindow(IntPtr hwnd);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// All three counts are in bytes and come back through the ref parameters; the bool tells
        /// whether they were filled.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool GetDiskFreeSpaceEx(String directory, ref UInt64 lpFreeBytesAvailableToCaller, ref UInt64 lpTotalNumberOfBytes, ref UInt64 lpTotalNumberOfFreeBytes);

        [DllImport("coredll.dll")]
        public static extern void NKDbgPrintfW(string strMsg);

        /// <summary>
        /// The line ending is appended before formatting, so braces in strFormat act as format
        /// items and literal braces must be doubled. Example: UartWriteLine("x={0}", 5) prints x=5
        /// followed by CR LF.
        /// </summary>
        public static void UartWriteLine(string strFormat, params object[] objs)
        {
            WinApi.NKDbgPrintfW(string.Format(strFormat + "\r\n", objs));
        }

        /// <summary>
        /// Returns the number of fonts added or removed, 0 on failure; broadcast WM_FONTCHANGE
        /// afterwards so running windows see the change.
        /// </summary>
        [DllImport("coredll")]
        public static extern int AddFontResource(
            [In, MarshalAs(UnmanagedType.LPWStr)] string fontSource);

        [DllImport("coredll")]
        public static extern int RemoveFontResource(
            [In, MarshalAs(UnmanagedType.LPWStr)] string fontSource);

        /// <summary>
        /// Reports how many pages go to object storage and to program RAM, plus the page size.
        /// SetSystemMemoryDivision moves the split when given the storage page count.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern int GetSystemMemoryDivision(
            ref int storage, ref int ram, ref int pageSize);

        [DllImport("coredll", SetLastError = true)]
        public static extern int SetSystemMemoryDivision(int pages);

        /// <summary>
        /// A class rather than a struct, so it is passed as a pointer and callers may pass null, as
        /// DoTouchCalibration does.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public sealed class PROCESS_INFORMATION
        {
            public IntPtr hProcess = IntPtr.Zero;
            public IntPtr hThread = IntPtr.Zero;
            public int dwProcessID;
            public int dwThreadID;
        }

        /// <summary>
        /// Returns nonzero when the process was started and 0 on failure. The Windows CE version
        /// expects IntPtr.Zero for the security, environment, directory and startup arguments.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern int CreateProcess(
            string pszImageName, string pszCmdLine, IntPtr psaProcess, IntPtr psaThread, int fInheritHandles, int fdwCreate, IntPtr pvEnvironment, IntPtr pszCurDir, IntPtr psiStartInfo, WinApi.PROCESS_INFORMATION pi);

        /// <summary>
        /// The timeout is in milliseconds, with -1 meaning no timeout; a return of 0 means the
        /// object became signalled.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int WaitForSingleObject(IntPtr handle, int milliseconds);

        /// <summary>
        /// While the process is still running, ExitCode comes back as STILL_ACTIVE, which is 259.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool GetExitCodeProcess(
            IntPtr ProcessHandle,
            out int ExitCode
            );

        /// <summary>
        /// psState names a power state or is null, in which case StateFlags picks the state.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

        /// <summary>
        /// Private; only ChooseColor calls it.
        /// </summary>
        [DllImport("cemmiapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int CEMMI_ChooseColor();

        /// <summary>
        /// 還原原本的Windows mouse cursor 必須呼叫此API否則外部執行檔(例如3rd party軟體)無法顯示cursor
        /// </summary>
        /// <param name="bShow"></param>
        /// <returns></returns>
        [DllImport("coredll.dll")]
        public static extern int ShowCursor(bool bShow);

        /// <summary>
        /// 移動cursor位置API，第一點座標參數代表X座標 第二點為Y座標
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <returns></returns>
        [DllImport("coredll.dll")]
        public static extern bool SetCursorPos(int X, int Y);

        /// <summary>
        /// The swap treats the native result as 0x00BBGGRR, which FromArgb(int) reads with red and
        /// blue exchanged, so the channels are reordered and alpha becomes 255. Example: a return
        /// of 0x000000FF gives c with B=255, and the result is pure red.
        /// </summary>
        public static System.Drawing.Color ChooseColor()
        {
            System.Drawing.Color c = System.Drawing.Color.FromArgb(CEMMI_ChooseColor());
            return System.Drawing.Color.FromArgb(c.B, c.G, c.R);
        }

        /// <summary>
        /// 模擬mouse event=>用來模擬touch畫面
        /// dwFlags=>2 代表mouse down(touch panel down);4 代表mouse up(touch panel release)
        /// dwData=>Depend on the value of dwFlags use 0 for release/press
        /// dwExtraInfo=> 0 
        /// </summary>
        /// <param name="dwFlags"></param>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <param name="dwData"></param>
        /// <param name="dwExtraInfo"></param>
        [DllImport("coredll.dll")]
        public static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, IntPtr dwExtraInfo);

        /// <summary>
        /// Flag values for mouse_event: a tap is MEF_LEFTDOWN followed by MEF_LEFTUP at the same
        /// point.
        /// </summary>
        public const int MEF_LEFTDOWN = 0x2;
        public const int MEF_LEFTUP = 0x4;

        /// <summary>
        /// Partition and store searches follow one pattern: the First call returns a search handle
        /// and fills the first record, the Next call returns false when no records remain, and the
        /// Close call releases the handle.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr FindFirstPartition(
            IntPtr hStore, ref TPartInfo pInfo);

        [DllImport("coredll.dll")]
        public static extern bool FindNextPartition(
            IntPtr hSearch, ref TPartInfo pInfo);

        [DllImport("coredll.dll")]
        public static extern bool FindClosePartition(
            IntPtr hSearch);

        [DllImport("coredll.dll")]
        public static extern IntPtr FindFirstStore(ref TStoreInfo sInfo);

        [DllImport("coredll.dll")]
        public static extern bool FindNextStore(
            IntPtr hSearch, ref TStoreInfo sInfo);

        [DllImport("coredll.dll")]
        public static extern bool FindCloseStore(IntPtr hSearch);

        /// <summary>
        /// Store and partition handles from OpenStore and OpenPartition are released with
        /// CloseHandle.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr OpenStore(string szDeviceName);

        [DllImport("coredll.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("coredll.dll")]
        public static extern IntPtr OpenPartition(
            IntPtr hStore, string szPartitionName);

        /// <summary>
        /// Mount and dismount act on a partition handle obtained from OpenPartition.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool MountPartition(IntPtr hPartition);

        [DllImport("coredll.dll")]
        public static extern bool DismountPartition(IntPtr hPartition);

        // Returns ERROR_SUCCESS if it succeeds
        [DllImport("fatutil.dll")]
        public static extern int ScanVolumeEx(
             IntPtr hVolume,         // @parm Mounted volume handle received
                                                    // from OpenPartition
              ref TScanParams pScanParams);

        /// <summary>
        /// FormatStore erases the whole store, and DismountStore takes all of its partitions
        /// offline; CreatePartition adds a partition sized in sectors.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool FormatStore(IntPtr hStore);

        [DllImport("coredll.dll")]
        public static extern bool DismountStore(IntPtr hStore);

        [DllImport("coredll.dll")]
        public static extern bool CreatePartition(
            IntPtr hStore, string szPartitionName, long nNumberSectors);
    }
}
