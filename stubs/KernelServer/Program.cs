// Stand-in for the controller's kernel server OCAPIServer_WinCE.exe: hosts the simulated kernel of the
// Calleno.OpenCNC stand-in and answers the kernel protocol (one line per request, see the SDK's Kernel.cs)
// on TCP port ServerPort of OpenCNC.ini (6011), on every address. Usage: OCAPIServer_WinCE.exe [NO_UI]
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
            Console.WriteLine("kernel server on port " + KernelHost.Port);
            while (true)
            {
                var c = l.AcceptTcpClient();
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient c)
        {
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
        }
    }
}
