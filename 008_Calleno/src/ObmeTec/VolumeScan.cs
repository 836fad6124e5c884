/*
 * Runs a file-system check on one named volume. OpenVolume walks every storage device and its
 * partitions to get a partition handle. Scan passes that handle to ScanVolumeEx with two callbacks
 * that forward to the public events, then keeps the results in static fields. All this state is
 * static and shared by every caller.
 */
using System;
using System.Runtime.InteropServices;
using Calleno.MMICommon;

namespace ObmeTec.VolumeScan
{
    /// <summary>
    /// Checks (and fixes) the file system of one volume through fatutil's ScanVolumeEx, reporting
    /// progress and questions through the events.
    /// </summary>
    public static class Scandisk
    {
        public delegate void ScanProgressDelegate(int dwPercent);
        public delegate int ScanMessageDelegate(string msg, string caption, bool yesNo);
        public static event ScanProgressDelegate ScanProgressEvent;
        public static event ScanMessageDelegate ScanMessageEvent;

        public static TScanResults ScanResults;
        public static bool ErrorFound;

        delegate void PfnProgress(int dwPercent);
        delegate int PfnMessage(string szMessage, string szCaption, int fYesNo);
        // Held here so the callbacks outlive the native call.
        static PfnProgress m_pfnProgress = delegate(int nPercent) { if (ScanProgressEvent != null) ScanProgressEvent(nPercent); };
        /// <summary>
        /// With no ScanMessageEvent handler the callback answers 1 to every question; fYesNo
        /// arrives as an int and is passed on as true when nonzero.
        /// </summary>
        static PfnMessage m_pfnMessage = delegate(string szMsg, string szCaption, int fYesNo)
            { return (ScanMessageEvent != null) ? ScanMessageEvent(szMsg, szCaption, fYesNo != 0) : 1; };

        /// <summary>
        /// Scans the partition mounted as \volume; false when there is no such partition or the
        /// scan fails.
        /// </summary>
        public static bool Scan(string volume)
        {
            IntPtr hPart = OpenVolume(volume);
            if (hPart == IntPtr.Zero)
                return false;

            TScanParams sp = new TScanParams();
            // cbSize must hold the struct's marshalled size before the native call, as in
            // OpenVolume.
            sp.cbSize = Marshal.SizeOf(sp);
            sp.pfnProgress = Marshal.GetFunctionPointerForDelegate(m_pfnProgress);
            sp.pfnMessage = Marshal.GetFunctionPointerForDelegate(m_pfnMessage);
            // Only a return of 0 counts as success; the handle is closed before the results are
            // read back from the local struct.
            bool bOk = WinApi.ScanVolumeEx(hPart, ref sp) == 0;
            WinApi.CloseHandle(hPart);

            // These fields change only when a partition was found; a call that returns false at
            // the start keeps the previous results.
            ScanResults = sp.sr;
            ErrorFound = sp.sr.dwTotalErrors > 0;
            return bOk;
        }

        static IntPtr OpenVolume(string volume)
        {
            IntPtr hPart = IntPtr.Zero;
            TStoreInfo si = new TStoreInfo();
            si.cbSize = Marshal.SizeOf(si);
            IntPtr hStores = WinApi.FindFirstStore(ref si);
            // Both a null handle and -1 mean no store enumeration was started.
            if (hStores == IntPtr.Zero || hStores == new IntPtr(-1))
                return IntPtr.Zero;
            do
            {
                IntPtr hStore = WinApi.OpenStore(si.szDeviceName);
                TPartInfo pi = new TPartInfo();
                pi.cbSize = Marshal.SizeOf(pi);
                IntPtr hParts = WinApi.FindFirstPartition(hStore, ref pi);
                if (hParts != IntPtr.Zero && hParts != new IntPtr(-1))
                {
                    do
                    {
                        // Leading backslashes are trimmed and case is ignored, so a volume name
                        // \Storage matches Scan("storage").
                        if (pi.szVolumeName.TrimStart('\\').Equals(volume, StringComparison.OrdinalIgnoreCase))
                            hPart = WinApi.OpenPartition(hStore, pi.szPartitionName);
                    } while (hPart == IntPtr.Zero && WinApi.FindNextPartition(hParts, ref pi));
                    WinApi.FindClosePartition(hParts);
                }
                WinApi.CloseHandle(hStore);
            } while (hPart == IntPtr.Zero && WinApi.FindNextStore(hStores, ref si));
            WinApi.FindCloseStore(hStores);
            return hPart;
        }
    }
}
