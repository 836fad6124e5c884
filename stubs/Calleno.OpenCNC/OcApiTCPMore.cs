// Stand-in for the controller SDK Calleno.OpenCNC: OcApiTCP file transfer, backup list, install and
// server queries, all over the kernel-server connection (FGET/FPUT/LIST/RELOAD lines of Kernel.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Calleno.OpenCNC
{
    public static partial class OcApiTCP
    {
        [Flags]
        public enum TModifyMethods : uint
        {
            MM_NULL = 0, MM_PLC = 1, MM_PARAMETER = 2, MM_MACRO = 4, MM_REGISTRY = 8, MM_OCRES = 16, MM_OPLOG = 32, MM_SOFTWARE = 64
        }

        public enum TModifyError { MOSUCCESS = 0, MONOTSUPPORT, MONOTCONNECT, MONOFF }

        // A value: the macro import fills one and adds it to the list once for each file.
        public struct TFileTransferParameter
        {
            public string LocalFileName, DestFileName;
        }

        public delegate void OCAPITCPFileDownloadStoppedEventHandler(IntPtr Sender, ushort ErrorNo);
        public delegate void FileDownloadStoppedEventHandler(FileDownload Sender, TErrorCode ErrorNO);
        public delegate void FileSendStoppedEventHandler(FileSend Sender, TErrorCode ErrorNO);

        // One file copied on a worker thread; progress in bytes. The size is known when Start returns (the callers read
        // TotalProgress then, and a progress poll reads the total before the count, which never passes it).
        public abstract class Transfer : IDisposable
        {
            protected uint total, current;
            public uint TotalProgress() { return total; }
            public uint CurrentProgress() { return current; }
            protected abstract uint Size(string local, string dest);
            protected abstract bool Run(string local, string dest);
            protected abstract void Done(TErrorCode e);

            public bool Start(string local, string dest)
            {
                if (!IsTCPMode()) return false;
                current = 0;
                total = Size(local, dest);
                new Thread(() =>
                {
                    bool ok = false;
                    try { ok = Run(local, dest); } catch (Exception) { }
                    Done(ok ? TErrorCode.FTP_OK : TErrorCode.EConnectionAborted);
                }) { IsBackground = true }.Start();
                return true;
            }

            public void Dispose() { }
        }

        public class FileDownload : Transfer
        {
            public event FileDownloadStoppedEventHandler Stopped;
            public static void FileDownloadEnd(IntPtr handle) { }
            byte[] data;

            protected override uint Size(string local, string dest)
            {
                string b = Cnc.Ok("FGET " + dest);
                data = b == null ? null : Convert.FromBase64String(b);
                return data == null ? 0 : (uint)data.Length;
            }

            protected override bool Run(string local, string dest)
            {
                if (data == null) return false;
                string p = OcSettings.Host(local);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(p)));
                File.WriteAllBytes(p, data);
                current = total;
                return true;
            }

            protected override void Done(TErrorCode e) { if (Stopped != null) Stopped(this, e); }
        }

        public class FileSend : Transfer
        {
            public event FileSendStoppedEventHandler Stopped;

            protected override uint Size(string local, string dest)
            {
                string p = OcSettings.Host(local);
                return File.Exists(p) ? (uint)new FileInfo(p).Length : 0;
            }

            protected override bool Run(string local, string dest)
            {
                byte[] d = File.ReadAllBytes(OcSettings.Host(local));
                bool ok = Cnc.Ok("FPUT " + dest + " " + Convert.ToBase64String(d)) != null;
                if (ok) current = total;
                return ok;
            }

            protected override void Done(TErrorCode e) { if (Stopped != null) Stopped(this, e); }
        }

        // Files sent before are already in place on the kernel's disk, except macros, which the kernel then puts in its
        // macro folder; parameters are reloaded.
        public static TModifyError Install(TModifyMethods method)
        {
            if (!IsTCPMode()) return TModifyError.MONOTCONNECT;
            if ((method & TModifyMethods.MM_SOFTWARE) != 0) return TModifyError.MONOTSUPPORT;
            if ((method & TModifyMethods.MM_MACRO) != 0 && Cnc.Ok("MACROS") == null) return TModifyError.MONOTCONNECT;
            if ((method & TModifyMethods.MM_PARAMETER) != 0 && Cnc.Ok("RELOAD") == null) return TModifyError.MONOTCONNECT;
            return TModifyError.MOSUCCESS;
        }

        public static bool TCPFileExists(string path) { return Cnc.Ok("FEXISTS " + path) == "1"; }

        // Writes the kernel's files of the chosen kinds to listFile ("[Kind]" lines, then one path a line).
        public static void GetBackupList(ref IntPtr handle, uint methods, string listFile, OCAPITCPFileDownloadStoppedEventHandler stopped)
        {
            handle = new IntPtr(1);
            var kinds = new[] {
                Tuple.Create(TModifyMethods.MM_PLC, "PLC", "Ladder"), Tuple.Create(TModifyMethods.MM_PARAMETER, "Parameter", "Data"),
                Tuple.Create(TModifyMethods.MM_MACRO, "Macro", "Macro"), Tuple.Create(TModifyMethods.MM_REGISTRY, "Registry", "RegDir"),
                Tuple.Create(TModifyMethods.MM_OPLOG, "OPLog", "Log") };
            var sb = new StringBuilder();
            bool ok = true;
            foreach (var k in kinds)
            {
                if ((methods & (uint)k.Item1) == 0) continue;
                string r = Cnc.Ok("LIST " + Cnc.LookupDirs(k.Item3));
                if (r == null) { ok = false; break; }
                sb.AppendLine("[" + k.Item2 + "]");
                foreach (string f in r.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries)) sb.AppendLine(f);
            }
            IntPtr h = handle;
            if (ok) File.WriteAllText(OcSettings.Host(listFile), sb.ToString());
            new Thread(() => stopped(h, (ushort)(ok ? 0 : 1))) { IsBackground = true }.Start();
        }

        // Asks the kernel server at ip for its version (major << 24 | minor << 16 | build); 0 = reached.
        public static int GetRemoteKernelServerVersion(string ip, uint timeout, ref uint info, ref TErrorCode err)
        {
            string v = Ask(ip, (int)timeout, "VER");
            if (v == null) { err = TErrorCode.EHostUnreachable; return -1; }
            var ver = new Version(v);
            info = (uint)(ver.Major << 24 | ver.Minor << 16 | ver.Build);
            err = TErrorCode.FTP_OK;
            return 0;
        }

        // Looks for a kernel server at the settings' server address and returns its serial number.
        public static void QueryRemoteCNCatLan(StringBuilder serialNo, int size)
        {
            string s = Ask(OcSettings.Get("ServerIP", "127.0.0.1"), 1000, "SN");
            if (!string.IsNullOrEmpty(s)) serialNo.Append(s.Length > size ? s.Substring(0, size) : s);
        }

        static string Ask(string ip, int timeout, string line)
        {
            using (var c = new TcpClient())
            {
                try
                {
                    if (!c.ConnectAsync(ip, Port).Wait(Math.Max(timeout, 500))) return null;
                    c.ReceiveTimeout = Math.Max(timeout, 1000);
                    var s = c.GetStream();
                    var w = new StreamWriter(s) { NewLine = "\n", AutoFlush = true };
                    w.WriteLine(line);
                    string r = new StreamReader(s).ReadLine();
                    return r != null && r.StartsWith("OK") ? (r.Length > 3 ? r.Substring(3) : "") : null;
                }
                catch (Exception) { return null; }
            }
        }
    }
}
