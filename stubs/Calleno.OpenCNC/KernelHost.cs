// Stand-in for the controller SDK Calleno.OpenCNC: the entry the kernel-server stand-in
// (stubs/KernelServer, OCAPIServer_WinCE.exe) uses to host the simulated kernel.
namespace Calleno.OpenCNC
{
    public static class KernelHost
    {
        public static int Port { get { return OcApiTCP.Port; } }
        public static string Handle(string line) { return SimKernel.Local.Handle(line); }
    }
}
