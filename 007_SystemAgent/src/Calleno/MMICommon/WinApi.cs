using System;
using System.IO;		//include StreamWriter class
using System.Text;
using System.Timers;
using System.Windows.Forms;
using System.Runtime.InteropServices;	//include DLLImport  和 DLL的function
using System.Drawing;
namespace Calleno.MMICommon
{
    public class WinApi
    {
        /// <summary>
        /// Flags for LocalAlloc and LocalReAlloc. LPTR has the same value as LMEM_ZEROINIT because
        /// it is LMEM_FIXED, which is zero, combined with LMEM_ZEROINIT, giving a fixed block
        /// filled with zeros.
        /// </summary>
        public const UInt32 LMEM_FIXED = 0x0000;
        public const UInt32 LMEM_MOVEABLE = 0x0002;
        public const UInt32 LMEM_ZEROINIT = 0x0040;
        public const UInt32 LPTR = 0x0040;


        /// <summary>
        /// Indices for GetWindowLong and SetWindowLong. The negative values select window fields
        /// rather than byte offsets into extra window memory.
        /// </summary>
        public const int GWL_WNDPROC = (-4);
        public const int GWL_HINSTANCE = (-6);
        public const int GWL_HWNDPARENT = (-8);
        public const int GWL_STYLE = (-16);
        public const int GWL_EXSTYLE = (-20);
        public const int GWL_USERDATA = (-21);
        public const int GWL_ID = (-12);
        /// <summary>
        /// These are UInt32 because WS_POPUP sets the top bit and would not fit in a positive int.
        /// </summary>
        public const UInt32 WS_POPUP = 0x80000000;
        public const UInt32 WS_BORDER = 0x00800000;
        public const UInt32 WS_CHILD = 0x40000000;
        public const UInt32 WS_VISIBLE = 0x10000000;
        public const UInt32 WS_CAPTION = 0x00C00000;     /* WS_BORDER | WS_DLGFRAME  */



        /// <summary>
        /// Every field is 16 bits and in the order of the native SYSTEMTIME, which GetLocalTime and
        /// SetLocalTime read and write by reference, so fields must not be reordered or widened.
        /// </summary>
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
        /// Holds the 64-bit file time as two 32-bit halves, low half first.
        /// </summary>
        public struct FILETIME
        {
            public int dwLowDateTime;
            public int dwHighDateTime;
        }

        /// <summary>
        /// Filled by FindFirstFile. The names are marshalled as fixed inline buffers of 260 and 14
        /// characters. The full file size is nFileSizeHigh * 2^32 + nFileSizeLow.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct WIN32_FIND_DATA
        {
            public UInt32 dwFileAttributes;
            public WinApi.FILETIME ftCreationTime;
            public WinApi.FILETIME ftLastAccessTime;
            public WinApi.FILETIME ftLastWriteTime;
            public UInt32 nFileSizeHigh;
            public UInt32 nFileSizeLow;
            public UInt32 dwReserved0;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }


        /// <summary>
        /// Sending WM_FONTCHANGE to HWND_BROADCAST tells all top-level windows that fonts were
        /// added or removed. It must be converted to IntPtr before it is passed to SendMessage.
        /// </summary>
        public const UInt32 HWND_BROADCAST = 0xFFFF;    /* 傳送給所有的視窗 */
        public const int WM_FONTCHANGE = 0x001D;

        public const int MEF_LEFTDOWN = 0x2;
        public const int MEF_LEFTUP = 0x4;

        [DllImport("coredll.dll")]
        public static extern IntPtr LocalAlloc(UInt32 uFlags, int uBytes);

        [DllImport("coredll.dll")]
        public static extern IntPtr LocalFree(IntPtr hMem);

        [DllImport("coredll.dll")]
        public static extern IntPtr LocalReAlloc(IntPtr hMem, int uBytes, UInt32 uFlags);

        /// <summary>
        /// Takes a pointer, not a SystemTime by reference, so the caller must supply unmanaged
        /// memory holding the fields in SystemTime order. The result lands in one Int64 whose
        /// halves match FILETIME.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int SystemTimeToFileTime(IntPtr lpSystemTime, ref Int64 lpFileTime);

        [DllImport("Coredll.dll", SetLastError = true)]
        public static extern bool GetLocalTime(ref SystemTime lpSystemTime);

        [DllImport("Coredll.dll", SetLastError = true)]
        public static extern bool SetLocalTime(ref SystemTime lpSystemTime);

        /// <summary>
        /// Bound explicitly to the wide-character entry point. On failure it returns
        /// INVALID_HANDLE_VALUE rather than IntPtr.Zero. A valid handle must be released with
        /// FindClose.
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "FindFirstFileW", SetLastError = true)]
        public static extern IntPtr FindFirstFile(string lpFileName, ref WIN32_FIND_DATA lpFindFileData);

        [DllImport("Coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool FindClose(IntPtr hFindFile);

        [DllImport("Coredll.dll")]
        public static extern void GlobalMemoryStatus(out MemoryStatus status);

        public struct MemoryStatus
        {
            public uint Length;
            public uint MemoryLoad;
            public uint TotalPhysical;
            public uint AvailablePhysical;
            public uint TotalPageFile;
            public uint AvailablePageFile;
            public uint TotalVirtual;
            public uint AvailableVirtual;
        }

        /// <summary>
        /// CR LF is appended to the format string before formatting, so each call emits exactly one
        /// line. Braces in strFormat are read as placeholders for objs, and a literal brace must be
        /// doubled.
        /// </summary>
        public static void UartWriteLine(string strFormat, params Object[] objs)
        {
            NKDbgPrintfW(string.Format(strFormat + "\r\n", objs));
        }

        [DllImport("coredll.dll")]
        public static extern IntPtr GetWindow(IntPtr hwnd, int wCmd);
        //取得视窗 text
        [DllImport("coredll.dll", EntryPoint = "GetWindowTextW")]
        public static extern int GetWindowText(IntPtr hwnd, StringBuilder sb, int cch);

        [DllImport("coredll.dll", EntryPoint = "FindWindowW")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("coredll.dll", EntryPoint = "CreateWindowExW")]
        public static extern IntPtr CreateWindowEx(int dwExStyle, string ClassName, string WindowName, UInt32 dwStyle, int X, int Y, int nWidth, int nHeight, IntPtr hParent, int hMenu, int hInstance, IntPtr lpParam);

        [DllImport("coredll.dll")]
        public static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("coredll.dll", EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr WParam, IntPtr LParam);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern void keybd_event(int bVk, int bScan, int dwFlags, int dwExtraInfo);
        /// <summary>
        /// A key press takes two calls: one with dwFlags 0 and a second with KEYEVENTF_KEYUP.
        /// </summary>
        public const int KEYEVENTF_EXTENDEDKEY = 0x1;
        public const int KEYEVENTF_KEYUP = 0x2;
        /// <summary>
        /// These select which related window GetWindow returns. To walk siblings, start from
        /// GW_HWNDFIRST and repeat GW_HWNDNEXT until IntPtr.Zero comes back.
        /// </summary>
        public const int GW_HWNDFIRST = 0;
        public const int GW_HWNDLAST = 1;
        public const int GW_HWNDNEXT = 2;
        public const int GW_HWNDPREV = 3;
        public const int GW_OWNER = 4;
        public const int GW_CHILD = 5;

        [DllImport("coredll.dll")]
        public static extern int SetForegroundWindow(IntPtr hwnd);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("coredll.dll")]
        public static extern bool GetDiskFreeSpaceEx(string directory,
            ref UInt64 lpFreeBytesAvailableToCaller, ref UInt64 lpTotalNumberOfBytes,
            ref UInt64 lpTotalNumberOfFreeBytes);

        [DllImport("coredll.dll")]
        public static extern void NKDbgPrintfW(string strMsg);

        [DllImport("coredll", EntryPoint = "AddFontResource")]
        public static extern int AddFontResource([In(), MarshalAs(UnmanagedType.LPWStr)] string fontSource);

        [DllImport("coredll", EntryPoint = "RemoveFontResource")]
        public static extern int RemoveFontResource([In(), MarshalAs(UnmanagedType.LPWStr)] string fontSource);


        [DllImport("coredll", SetLastError = true)]
        public static extern int GetSystemMemoryDivision(ref int storage, ref int ram, ref int pageSize);

        [DllImport("coredll", SetLastError = true)]
        public static extern int SetSystemMemoryDivision(int pages);

        /// <summary>
        /// Returns nonzero on success. PROCESS_INFORMATION is a class, so it is marshalled as a
        /// pointer to its fields without ref.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern int CreateProcess(string pszImageName, string pszCmdLine, IntPtr psaProcess, IntPtr psaThread, int fInheritHandles, int fdwCreate, IntPtr pvEnvironment, IntPtr pszCurDir, IntPtr psiStartInfo, PROCESS_INFORMATION pi);

        /// <summary>
        /// Waits on a handle for up to the given number of milliseconds. Passing -1 (INFINITE)
        /// waits without limit.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int WaitForSingleObject(IntPtr handle, int milliseconds);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool GetExitCodeProcess(IntPtr ProcessHandle, out int ExitCode);

        [DllImport("coredll.dll")]
        public static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

        /// <summary>
        /// Kept private so that callers go through ChooseColor, which corrects the channel order.
        /// </summary>
        [DllImport("cemmiapi.dll", CharSet = CharSet.Auto)]
        private static extern int CEMMI_ChooseColor();
        /// <summary>
        /// Provide a color choose dialog for window CE platform.
        /// </summary>
        public static Color ChooseColor()
        {
            // Color.FromArgb(int) reads the bytes as alpha, red, green, blue from high to low.
            // Rebuilding from B, G, R swaps the outer two channels and makes the color opaque. For
            // example, 0x0000FF, red in the low byte as in a COLORREF, first reads as blue 255 and
            // comes out as red 255.
            Color c = Color.FromArgb(CEMMI_ChooseColor());
            return Color.FromArgb(c.B, c.G, c.R);
        }

        ///ShowCursor(true):「顯示」滑鼠游標  
        ///ShowCursor(false)：「隱藏」滑鼠游標  
        [DllImport("coredll.dll")]
        public static extern int ShowCursor(bool bShow);

        //  移動滑鼠position  
        [DllImport("coredll.dll")]
        public static extern bool SetCursorPos(int X, int Y);

        /// <summary>
        /// A left click takes two calls: one with MEF_LEFTDOWN, then one with MEF_LEFTUP.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, IntPtr dwExtraInfo);

        //第一个分区
        [DllImport("coredll.dll")]
        public static extern IntPtr FindFirstPartition(IntPtr hStore, ref TPartInfo pInfo);
        //下一个分区
        [DllImport("coredll.dll")]
        public static extern bool FindNextPartition(IntPtr hSearch, ref TPartInfo pInfo);

        /// <summary>
        /// Partition and store search handles are closed with FindClosePartition and
        /// FindCloseStore, not CloseHandle. An enumeration repeats the FindNext call until it
        /// returns false.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool FindClosePartition(IntPtr hSearch);

        //第一个存储设备
        [DllImport("coredll.dll")]
        public static extern IntPtr FindFirstStore(ref TStoreInfo sInfo);

        //下一个存储设备
        [DllImport("coredll.dll")]
        public static extern bool FindNextStore(IntPtr hSearch, ref TStoreInfo sInfo);

        [DllImport("coredll.dll")]
        public static extern bool FindCloseStore(IntPtr hSearch);

        /// <summary>
        /// The store handle is released with CloseHandle and serves as hStore for
        /// FindFirstPartition and OpenPartition.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr OpenStore(string szDeviceName);

        [DllImport("coredll.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("coredll.dll")]
        public static extern IntPtr OpenPartition(IntPtr hStore, string szPartitionName);

        [DllImport("coredll.dll")]
        public static extern bool MountPartition(IntPtr hPartition);

        [DllImport("coredll.dll")]
        public static extern bool DismountPartition(IntPtr hPartition);

        //用于NAND EVA板子 HIVE分区有坏块时，对该分区进行TPartInfo扫描
        [DllImport("fatutil.dll")]
        public static extern int ScanVolumeEx(IntPtr hVolume, ref TScanParams pScanParams);

        /// <summary>
        /// Field order matches the native layout: two handles, then the process and thread IDs.
        /// </summary>
        public sealed class PROCESS_INFORMATION
        {
            public IntPtr hProcess = IntPtr.Zero;
            public IntPtr hThread = IntPtr.Zero;
            public int dwProcessID = 0;
            public int dwThreadID = 0;
        }

    }
}
