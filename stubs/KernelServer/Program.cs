// Stand-in for the controller's kernel server OCAPIServer_WinCE.exe: hosts the simulated kernel of the
// Calleno.OpenCNC stand-in and answers the kernel protocol (one line per request, see the SDK's Kernel.cs)
// on TCP port ServerPort of OpenCNC.ini (6011), on every address. Usage: OCAPIServer_WinCE.exe [NO_UI]
// It logs start and client connections to \DiskC\ServLOG.txt and holds PLC S98 = 255 while it serves.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Calleno.OpenCNC;

namespace KernelServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            var l = new TcpListener(IPAddress.Any, KernelHost.Port);
            l.Start();
            KernelHost.Handle("SET S 98 255");
            Log("server started on port " + KernelHost.Port);
            while (true)
            {
                var c = l.AcceptTcpClient();
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }

        static void Log(string text)
        {
            string f = (Cnc.LookupDirs("Shared") + "\\ServLOG.txt").Replace('\\', Path.DirectorySeparatorChar);
            try { lock (typeof(Program)) File.AppendAllText(f, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss ") + text + Environment.NewLine); }
            catch (IOException) { }
            Console.WriteLine(text);
        }

        static void Serve(TcpClient c)
        {
            Log("client " + c.Client.RemoteEndPoint + " connected");
            using (c)
            using (var s = c.GetStream())
            {
                var rd = new StreamReader(s, Encoding.UTF8);
                var wr = new StreamWriter(s, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
                try
                {
                    string line;
                    while ((line = rd.ReadLine()) != null) wr.WriteLine(KernelHost.Handle(line));
                }
                catch (IOException) { }
            }
            Log("client disconnected");
        }
    }
}
