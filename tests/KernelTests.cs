/*
 * Two kernel tests. One starts a written NC program through PLC registers and waits for the shared
 * Cnc.State to return to Idle. The other connects OcApiTCP to a server process, checks that a
 * parameter write reaches Param.dat, then kills the server and expects the retry event and a
 * dropped link.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Calleno.OpenCNC;
using Xunit;

public class KernelTests
{
    /// <summary>
    /// Polls at most 200 times at 50 ms, about 10 s, and returns without failing; the caller's
    /// asserts decide.
    /// </summary>
    static void WaitIdle()
    {
        for (int i = 0; i < 200 && Cnc.State.CncStatus != Cnc.ECncStatus.Idle; i++) Thread.Sleep(50);
    }

    [Fact]
    public void CycleStartByR520RunsMainProgramAndMovesAxes()
    {
        File.WriteAllText("/DiskC/OpenCNC/NcFiles/O9001", "O9001\nN10 G1 X1 Y1 Z0 F6000\nN20 G2 X2 Y0 R1 (arc)\nM30\nG0 X9\n");
        Cnc.ResetCNC();
        Cnc.PLC.RRegister[522] = 9001;
        int r = Cnc.PLC.RRegister[520];
        // Setting and then clearing bit 0 pulses it and leaves the other bits of R520 as they
        // were; the status must already be Run after the pulse.
        Cnc.PLC.RRegister[520] = r | 1;
        Cnc.PLC.RRegister[520] = r & ~1;
        Assert.Equal(Cnc.ECncStatus.Run, Cnc.State.CncStatus);
        WaitIdle();
        // M30 ends the run before the trailing G0 X9, so X is expected as 2000, Y and Z as 0, and
        // the current line as 4, the M30 line.
        Assert.Equal(new[] { 2000, 0, 0 }, new[] { Cnc.State[101], Cnc.State[102], Cnc.State[103] });
        Assert.Equal(4, Cnc.State.CurrentLineno);
        Assert.Equal("O9001", Cnc.State.CurrentMainProgram);
        Assert.Empty(Cnc.Alarm.GetPending());
    }

    [Fact]
    public void TcpModeGoesThroughKernelServerAndLostLinkIsReported()
    {
        // No server is running yet, so this connect must fail.
        Assert.False(OcApiTCP.Connect("127.0.0.1", 1000));
        Assert.False(OcApiTCP.isConnected());
        string root = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
        var server = Process.Start("mono", Path.Combine(root, "bin", "OCAPIServer_WinCE.exe"));
        try
        {
            for (int i = 0; i < 50 && !OcApiTCP.Connect("127.0.0.1", 1000); i++) Thread.Sleep(200);
            Assert.True(OcApiTCP.isConnected());
            int v = Environment.TickCount & 0xffff;
            Cnc.Param[3001] = v;
            Assert.Equal(v, Cnc.Param[3001]);
            byte[] dat = File.ReadAllBytes("/DiskC/OpenCNC/Data/Param.dat");
            // The value is read straight from the file at byte offset 28 + 3001 * 4 = 12032.
            Assert.Equal(v, BitConverter.ToInt32(dat, 28 + 3001 * 4));
            bool retrying = false;
            // The handler cancels the retry, and the read after the kill is expected to give 0.
            OcApiTCP.RetryingEventHandler h = (OcApiTCP.TErrorCode e, string fn, ref bool cancel) => { retrying = true; cancel = true; };
            OcApiTCP.TCPRetrying += h;
            server.Kill();
            server.WaitForExit();
            Assert.Equal(0, Cnc.Param[3001]);
            OcApiTCP.TCPRetrying -= h;
            Assert.True(retrying);
            Assert.False(OcApiTCP.isConnected());
        }
        finally
        {
            OcApiTCP.DisconnectEx();
            if (!server.HasExited) server.Kill();
        }
    }
}
