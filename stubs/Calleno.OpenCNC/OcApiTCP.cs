// Stand-in for the controller SDK Calleno.OpenCNC: OcApiTCP, the TCP client of the kernel server
// (stubs/KernelServer, OCAPIServer_WinCE.exe) on port ServerPort of OpenCNC.ini (6011). While connected
// ("TCP mode") every Cnc access is one line of the kernel protocol (see Kernel.cs), answered by one line.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace Calleno.OpenCNC
{
    public static partial class OcApiTCP
    {
        public enum TInitialErrorCode
        {
            Success = 0, FindFail = 1, FIND_FAIL = 1, FindAnotherCnc = 2, UserCancel = 3, CANCEL = 3, SearchTimeout = 4, RECEIVE_TIMEOUT = 4,
            DelayTimeFail = 5, DELAYTIME_INCORRECT = 5, OVERTIMES = 6, ConnectFail = 7
        }

        public enum TErrorCode : uint
        {
            FTP_OK = 0, ETimeOut = 10060, ETimeOutDropped = 10061, EHostUnreachable = 10065, ENetUnreachable = 10051,
            EConnectionAborted = 10053, EConnectionReset = 10054
        }

        public delegate void RetryingEventHandler(TErrorCode uErrorNO, string lpFunctionName, ref bool bCancel);
        public delegate void RetriedEventHandler(string lpFunctionName);
        public delegate void ConfirmRetryEventHandler(bool bSuccess);
        public static event RetryingEventHandler TCPRetrying;
        public static event RetriedEventHandler TCPRetried;
        public static event ConfirmRetryEventHandler TCPConfirmRetry;
        public static uint RetriedTime;

        static TcpClient cli;
        static StreamReader rd;
        static StreamWriter wr;
        static string server;
        static int tmo = 3000;
        static readonly object io = new object();

        internal static int Port { get { return OcSettings.Int("ServerPort", 6011); } }

        public static TInitialErrorCode InitOcFormLibrary()
        {
            foreach (string f in new[] { Cnc.LookupDirs("Shared") + "\\OCRes\\Common\\DipoleSettings.xml", Cnc.LookupDirs("Shared") + "\\" + Cnc.LookupDirs("StdMMIResource") + "\\Common\\DipoleSettings.xml" })
            {
                if (!File.Exists(OcSettings.Host(f))) continue;
                var x = new XmlDocument();
                x.Load(OcSettings.Host(f));
                var mode = x.SelectSingleNode("//TransferMode");
                if (mode == null || mode.InnerText.Trim() == "0") break;
                var ip = x.SelectSingleNode("//ServerIP");
                string server = ip == null ? "127.0.0.1" : ip.InnerText.Trim();
                int timeout = Node(x, "TimeOut", 3000), retryMax = Node(x, "RetryMax", 3), delay = Node(x, "DelayTime", 5000);
                // A failed connect is tried again after DelayTime, until the tries, with the RetriedTime ones of the
                // starts before (CncMon's restart argument), are over RetryMax.
                while (!Connect(server, timeout))
                {
                    if (++RetriedTime > retryMax) return TInitialErrorCode.OVERTIMES;
                    Thread.Sleep(delay);
                }
                return TInitialErrorCode.Success;
            }
            SimKernel.Local.ToString();
            return TInitialErrorCode.Success;
        }

        static int Node(XmlDocument x, string name, int def)
        {
            var n = x.SelectSingleNode("//" + name);
            int v;
            return n != null && int.TryParse(n.InnerText, out v) ? v : def;
        }

        public static bool Connect(string ip, int timeout)
        {
            DisconnectEx();
            tmo = Math.Max(timeout, 1000);
            var c = new TcpClient();
            try
            {
                if (!c.ConnectAsync(ip, Port).Wait(tmo)) { c.Close(); return false; }
            }
            catch (Exception) { c.Close(); return false; }
            Open(c);
            server = ip;
            return true;
        }

        static void Open(TcpClient c)
        {
            c.ReceiveTimeout = Math.Max(tmo, 5000);
            var s = c.GetStream();
            rd = new StreamReader(s, Encoding.UTF8);
            wr = new StreamWriter(s, new UTF8Encoding(false)) { NewLine = "\n" };
            cli = c;
        }

        public static bool isConnected() { return cli != null; }
        public static bool IsTCPMode() { return cli != null; }
        public static bool IsTCPMode(ref string serverName) { serverName = server; return cli != null; }

        public static void DisconnectEx()
        {
            var c = cli;
            cli = null;
            if (c != null) c.Close();
        }

        // One request, one answer; a lost link is retried while the TCPRetrying handlers let it.
        internal static string Send(string line)
        {
            lock (io)
            {
                while (true)
                {
                    var c = cli;
                    if (c == null) return null;
                    TErrorCode err;
                    try
                    {
                        wr.WriteLine(line);
                        wr.Flush();
                        string r = rd.ReadLine();
                        if (r != null) return r;
                        err = TErrorCode.EConnectionReset;
                    }
                    catch (IOException) { err = TErrorCode.ETimeOut; }
                    catch (ObjectDisposedException) { err = TErrorCode.EConnectionAborted; }
                    catch (InvalidOperationException) { err = TErrorCode.EConnectionAborted; }
                    c.Close();
                    string fn = line.Split(' ')[0];
                    bool ok = false;
                    while (!ok)
                    {
                        bool cancel = TCPRetrying == null;
                        if (!cancel) TCPRetrying(err, fn, ref cancel);
                        if (cancel || cli != c) { if (cli == c) cli = null; return null; }
                        var n = new TcpClient();
                        try { ok = n.ConnectAsync(server, Port).Wait(tmo); } catch (Exception) { }
                        if (ok) Open(n); else { n.Close(); Thread.Sleep(200); }
                        if (TCPConfirmRetry != null) TCPConfirmRetry(ok);
                    }
                    if (TCPRetried != null) TCPRetried(fn);
                }
            }
        }
    }
}
