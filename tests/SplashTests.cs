using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using ObmeTec;
using Xunit;
using SBQueue = Calleno.MMICommon.Install_Backup.SB;

// SB.exe's jobs through frmSB as Program runs it; CncMon's side of the "SB" queue is the library's writer.
public class SplashTests
{
    class Splash : frmSB
    {
        public void Press(Keys k) { OnKeyDown(new KeyEventArgs(k)); }
        /// <summary>
        /// Takes the first label as the percentage, so the form's control order matters. Log uses
        /// Single, which throws unless there is exactly one TextBox.
        /// </summary>
        public Label Percent { get { return Controls.OfType<Label>().First(); } }
        public string Log { get { return Controls.OfType<TextBox>().Single().Text; } }
    }

    static void Pump(Func<bool> done)
    {
        // Up to 200 rounds of 50 ms, about 10 s, with no failure of its own.
        for (int i = 0; i < 200 && !done(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
    }

    // The device log of the native and program stand-ins.
    public static string DeviceLog
    {
        // Reads the log from the directory in CE_DEVICE_DIR, or from /tmp/cedevice when that
        // variable is unset; a missing file reads as empty.
        get { string l = (Environment.GetEnvironmentVariable("CE_DEVICE_DIR") ?? "/tmp/cedevice") + "/device.log"; return File.Exists(l) ? File.ReadAllText(l) : ""; }
    }

    // A program that notes its arguments in <path>.args.
    static void Recorder(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // The script writes its arguments to a file named after itself plus ".args"; chmod makes
        // it runnable.
        File.WriteAllText(path, "#!/bin/sh\nprintf '%s' \"$*\" > \"$0.args\"\n");
        Process.Start("chmod", "+x " + path).WaitForExit();
        // A stale args file would satisfy the later wait, so it is removed first.
        File.Delete(path + ".args");
    }

    [Fact]
    public void B1_QueueMessagesMoveTheProgressAndStarHidesIt()
    {
        // Messages of earlier CncMon runs are read off first.
        System.MessagingCE.P2PMessageQueue old = new System.MessagingCE.P2PMessageQueue(true, "SB");
        // Receives with a zero timeout until a read no longer succeeds, which empties the queue.
        while (old.Receive(new System.MessagingCE.Message(), 0) == System.MessagingCE.ReadWriteResult.Success) { }
        old.Close();
        using (Splash s = new Splash())
        {
            s.Show();
            SBQueue.InitMsgQueue();
            SBQueue.WriteMsg(30, "MMI: StartUp");
            Pump(() => s.Percent.Text == "30");
            Assert.Equal("30", s.Percent.Text);
            Assert.Contains("Initial OCKrnl: Ready", s.Log);
            Assert.Contains("MMI: StartUp", s.Log);
            // A "*" message hides the percentage label.
            SBQueue.WriteMsg("*");
            Pump(() => !s.Percent.Visible);
            Assert.False(s.Percent.Visible);
            SBQueue.DeinitMsgQueue();
        }
    }

    [Fact]
    public void B2_FirstBootOfANewDeviceSetsTheDependencyAndLaterBootsScanDiskA()
    {
        // HKLM\init as the factory registry holds it, before SB's first boot.
        using (RegistryKey k = Registry.LocalMachine.OpenSubKey("init", true))
        {
            // With false, a missing value is not an error, so this works on a fresh registry too.
            k.DeleteValue("Depend53", false);
            k.DeleteValue("Depend57", false);
        }
        using (Splash s = new Splash())
        {
            s.Show();
            // On the first boot no disk scan runs; the second form below finds the dependency set
            // and scans.
            Assert.DoesNotContain("Summary of scan:", s.Log);
        }
        using (RegistryKey k = Registry.LocalMachine.OpenSubKey("init"))
            Assert.Equal(new byte[] { 20, 0, 30, 0, 53, 0 }, (byte[])k.GetValue("Depend57"));
        using (Splash s = new Splash())
        {
            s.Show();
            Assert.Contains("Summary of scan:", s.Log);
            Assert.Contains("Scan DiskA 100%", s.Log);
        }
    }

    [Fact]
    public void B3_SettingFileOnTheUsbDiskStartsSAWhichAppliesIt()
    {
        // SA.exe where the device keeps it (drives.sh); started from / as the README starts SB. Its settings file sets
        // the device's date, which the clock stand-in notes.
        string today = DateTime.Now.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture), log = DeviceLog, cwd = Environment.CurrentDirectory;
        File.WriteAllText("/USBDisk/Setting0.ini", "Date=" + today + "\n");
        // The working directory is restored in finally, so other tests see the one they started
        // with.
        Environment.CurrentDirectory = "/";
        try
        {
            using (Splash s = new Splash())
            {
                s.Show();
                Assert.Contains("SA starts.", s.Log);
            }
            Assert.Contains("SetLocalTime " + today.Replace('/', '-'), DeviceLog.Substring(log.Length));
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
            File.Delete("/USBDisk/Setting0.ini");
        }
    }

    [Fact]
    public void B4_CtrlAltKeysStartExplorerCmdAndCncmonce()
    {
        Recorder("/DiskC/Shared/Dotnet/Cncmonce.exe");
        string log = DeviceLog;
        try
        {
            using (Splash s = new Splash())
            {
                s.Press(Keys.Control | Keys.Alt | Keys.E);
                s.Press(Keys.Control | Keys.Alt | Keys.K);
                s.Press(Keys.Control | Keys.Alt | Keys.C);
            }
            // The three keys start their programs asynchronously, so the test waits for the
            // recorder's args file and the cmd entry before asserting.
            Pump(() => File.Exists("/DiskC/Shared/Dotnet/Cncmonce.exe.args") && DeviceLog.Contains("cmd.exe started"));
            Assert.True(File.Exists("/DiskC/Shared/Dotnet/Cncmonce.exe.args"));
            Assert.Contains("explorer.exe started", DeviceLog.Substring(log.Length));
            Assert.Contains("cmd.exe started", DeviceLog.Substring(log.Length));
        }
        finally
        {
            File.Delete("/DiskC/Shared/Dotnet/Cncmonce.exe");
        }
    }
}
