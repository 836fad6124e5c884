/*
 * Drives the system agent wizard form in-process. A nested subclass shows the form, feeds keys
 * into OnKeyDown and picks radio buttons and files on its tab pages. Tests then read the finish
 * page's last label, the registry and the files written under /DiskA, /DiskC and /USBDisk. The
 * working directory is set to the root for each test and put back in Dispose. Helpers build
 * minimal installer packages with SharpZipLib, list zip entries and wait for installer processes
 * by scanning /proc. The disks are shared state, so several tests move, delete or restore files in
 * finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using SystemAgent;
using Xunit;

// SA.exe's jobs through frmSA as Program starts it; the keys are the wizard's (F11 next, Esc back).
public class SystemAgentTests : IDisposable
{
    /// <summary>
    /// Calls Show in the constructor so the tab pages and their controls exist before keys are
    /// sent; Press reaches the protected OnKeyDown.
    /// </summary>
    class Wizard : frmSA
    {
        public Wizard() { Show(); }
        public void Press(Keys k) { OnKeyDown(new KeyEventArgs(k)); }
        public TabControl Tabs { get { return Controls.OfType<TabControl>().Single(); } }
        /// <summary>
        /// The page index is the EPageId value, so the enum's order must match the order of the
        /// tabs.
        /// </summary>
        public Control Page(EPageId id) { return Tabs.TabPages[(int)id]; }
        /// <summary>
        /// Checks the item-th radio button in the page's Controls order; EOperation and
        /// SB.SelectItem values are used as those positions.
        /// </summary>
        public void Pick(EPageId id, int item) { Page(id).Controls.OfType<RadioButton>().ElementAt(item).Checked = true; }
        public string Finish { get { return Page(EPageId.FINISH).Controls.OfType<Label>().Last().Text; } }
    }

    // Windows CE resolves relative paths (the library's DiskC\...) from the root.
    readonly string cwd = Environment.CurrentDirectory;
    /// <summary>
    /// The field initializer runs before this body, so cwd holds the original directory before it
    /// is changed.
    /// </summary>
    public SystemAgentTests() { Environment.CurrentDirectory = "/"; }
    public void Dispose() { Environment.CurrentDirectory = cwd; }

    static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    // The installer's stand-in, where SA looks for it.
    static void PutInstaller()
    {
        // Copies OpenInstaller.exe from the test build to where the agent looks for it,
        // overwriting any earlier copy.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../bin/OpenInstaller.exe"), "/DiskC/Shared/Dotnet/OpenInstaller.exe", true);
    }

    /// <summary>
    /// Writes a zip with one entry, an ASCII installer configuration naming the package at version
    /// 1.
    /// </summary>
    static void Package(string zip, string name)
    {
        using (ZipOutputStream zs = new ZipOutputStream(File.Create(zip)))
        {
            byte[] xml = System.Text.Encoding.ASCII.GetBytes("<OpenInstaller><Install name=\"" + name + "\" version=\"1\"/></OpenInstaller>");
            zs.PutNextEntry(new ZipEntry("OpenInstallerConfigurationFile.xml"));
            zs.Write(xml, 0, xml.Length);
        }
    }

    static string[] Entries(string zip)
    {
        // Entry names are normalised to forward slashes, so assertions can use '/' whatever
        // separator the zip holds.
        using (ZipFile z = new ZipFile(zip))
            return z.Cast<ZipEntry>().Select(e => e.Name.Replace('\\', '/')).ToArray();
    }

    // The file list as the cursor keys leave it: only the named file selected.
    static string[] Choose(Wizard w, string dir, string name)
    {
        // Lists dir, selects only the named entry, then calls the selection handler directly so
        // the page takes the selection. Returns every name listed.
        FileListView files = w.Page(EPageId.FILE_DIALOG).Controls.OfType<FileListView>().Single();
        files.On_Focus(dir);
        foreach (ListViewItem i in files.Items)
            i.Selected = i.Text == name;
        files.FileListView_SelectedIndexChanged(files, EventArgs.Empty);
        return files.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
    }

    static bool Installer(string proc)
    {
        // Reads /proc/<pid>/cmdline. A process that ends between listing and reading gives an
        // IOException and counts as no installer.
        try { return File.ReadAllText(proc + "/cmdline").Contains("OpenInstaller.exe"); }
        catch (IOException) { return false; }
    }

    static void Wait(Func<bool> done)
    {
        // Polls every 100 ms for at most 300 rounds (30 s) and does not fail on a timeout.
        for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
    }

    static void Backup()
    {
        using (Wizard w = new Wizard())
        {
            // From MAIN with system backup picked, three F11 presses reach the finish page, which
            // must report completion.
            w.Pick(EPageId.MAIN, (int)EOperation.SYSTEM_BACKUP);
            w.Press(Keys.F11);
            w.Press(Keys.F11);
            w.Press(Keys.F11);
            Assert.StartsWith("系統備份完成", w.Finish);
        }
    }

    [Fact]
    public void SA1_WizardStartsInMainAndKeysWalkThePages()
    {
        using (Wizard w = new Wizard())
        {
            Assert.Equal((int)EPageId.MAIN, w.Tabs.SelectedIndex);
            w.Press(Keys.F11);
            Assert.Equal((int)EPageId.INFO, w.Tabs.SelectedIndex);
            w.Press(Keys.Escape);
            w.Pick(EPageId.MAIN, (int)EOperation.SYSTEM_RESTORE);
            w.Press(Keys.F11);
            Assert.Equal((int)EPageId.SELECT_SB, w.Tabs.SelectedIndex);
            w.Press(Keys.Escape);
            Assert.Equal((int)EPageId.MAIN, w.Tabs.SelectedIndex);
        }
    }

    [Fact]
    public void SA2_InfoShowsTheControllerIdentity()
    {
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"Software\Calleno\OpenCNC\CNC"))
            k.SetValue("SerialNo", "SN4711");
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey("Ident"))
            k.SetValue("NKVer", 650, RegistryValueKind.DWord);
        using (Wizard w = new Wizard())
        {
            w.Press(Keys.F11);
            string[] texts = w.Page(EPageId.INFO).Controls.OfType<Label>().Select(l => l.Text).ToArray();
            Assert.Contains("SN4711", texts);
            // NKVer 650 must show as 6.5, formatted for the current culture.
            Assert.Contains((6.5).ToString(), texts);
        }
    }

    [Fact]
    public void SA3_InternalBackupZipsTheDrivesUnderTheirCrc()
    {
        Write("/DiskC/OpenCNC/NcFiles/SA3.nc", "G0 X1");
        Backup();
        // Exactly one backup must exist. Its eight hex digits must be the CRC32 of the whole file,
        // upper case: a CRC of 0x1A2B3C4D gives SB_1A2B3C4D.zip.
        string zip = Directory.GetFiles("/DiskA/SB", "SB_????????.zip").Single();
        ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
        crc.Update(File.ReadAllBytes(zip));
        Assert.Equal(string.Format("SB_{0:X8}.zip", crc.Value), Path.GetFileName(zip));
        Assert.Contains("DiskC/OpenCNC/NcFiles/SA3.nc", Entries(zip));
        // The backup must also leave exactly one copy under /DiskC/SB.
        Assert.Single(Directory.GetFiles("/DiskC/SB", "SB_????????.zip"));
    }

    [Fact]
    public void SA4_RestoreOfAnEmptyDiskCPutsTheFilesBack()
    {
        PutInstaller();
        Write("/DiskC/OpenCNC/NcFiles/SA4.nc", "kept");
        Backup();
        // OpenCNC is moved away to make DiskC look empty. The finally block deletes whatever the
        // restore put there and moves the original back.
        Directory.Move("/DiskC/OpenCNC", "/DiskC/OpenCNC.sa4");
        try
        {
            using (Wizard w = new Wizard())
            {
                RadioButton[] items = w.Page(EPageId.MAIN).Controls.OfType<RadioButton>().ToArray();
                // With OpenCNC missing, image upgrade and OCRes removal must be offered disabled.
                Assert.False(items[(int)EOperation.IMAGE_UPGRADE].Enabled || items[(int)EOperation.OCRES_REMOVE].Enabled);
                w.Pick(EPageId.MAIN, (int)EOperation.SYSTEM_RESTORE);
                w.Press(Keys.F11);
                w.Press(Keys.F11);
                w.Press(Keys.F11);
                Assert.StartsWith("系統還原前置程序完成", w.Finish);
            }
            // The restore completes in the background, so the test waits for the file and for no
            // installer process to remain.
            Wait(() => File.Exists("/DiskC/OpenCNC/NcFiles/SA4.nc") && !Directory.GetDirectories("/proc").Any(d => Installer(d)));
            Assert.Equal("kept", File.ReadAllText("/DiskC/OpenCNC/NcFiles/SA4.nc"));
            // The boot list's binary values come through the restore as they were (read from the registry's file:
            // this process keeps its own copy of a key that it has read).
            Assert.Contains("type=\"bytearray\">FAA=<", File.ReadAllText("/etc/mono/registry/LocalMachine/init/values.xml"));
        }
        finally
        {
            if (Directory.Exists("/DiskC/OpenCNC"))
                Directory.Delete("/DiskC/OpenCNC", true);
            Directory.Move("/DiskC/OpenCNC.sa4", "/DiskC/OpenCNC");
        }
    }

    [Fact]
    public void SA5_SoftwareInstallCopiesACheckedPackageToDiskC()
    {
        PutInstaller();
        string tmp = "/USBDisk/package_tmp.zip";
        Package(tmp, "OpenCNC Application");
        ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
        crc.Update(File.ReadAllBytes(tmp));
        // The package is named after its own CRC32 in upper-case hex. Any copy already on DiskC is
        // deleted first, so File.Exists proves this install.
        string name = string.Format("package_{0:X8}.zip", crc.Value);
        File.Delete("/DiskC/" + name);
        File.Move(tmp, "/USBDisk/" + name);
        try
        {
            using (Wizard w = new Wizard())
            {
                w.Pick(EPageId.MAIN, (int)EOperation.SOFTWARE_INSTALL);
                w.Press(Keys.F11);
                Choose(w, @"\USBDisk", name);
                w.Press(Keys.F11);
                w.Press(Keys.F11);
                Assert.StartsWith("軟體安裝前置程序完成", w.Finish);
            }
            Assert.True(File.Exists("/DiskC/" + name));
        }
        finally
        {
            File.Delete("/USBDisk/" + name);
        }
    }

    [Fact]
    public void SA6_ImageInstallPacksTheWindowsFilesAndAsksForAReboot()
    {
        PutInstaller();
        Write("/DiskC/Shared/Windows/sa6.dll", "dll");
        Write("/USBDisk/NK_OS_1.2.bin", "image");
        File.Delete("/DiskC/Reboot.img");
        using (Wizard w = new Wizard())
        {
            w.Pick(EPageId.MAIN, (int)EOperation.IMAGE_UPGRADE);
            w.Press(Keys.F11);
            Choose(w, @"\USBDisk", "NK_OS_1.2.bin");
            w.Press(Keys.F11);
            w.Press(Keys.F11);
            Assert.StartsWith("映像檔安裝完成", w.Finish);
        }
        Assert.True(File.Exists("/DiskC/Reboot.img"));
        // Takes the newest package on DiskC by write time, since earlier tests may have left
        // others.
        string pkg = Directory.GetFiles("/DiskC", "package_*.zip").OrderBy(File.GetLastWriteTime).Last();
        Assert.Contains("Windows/sa6.dll", Entries(pkg));
        Assert.Contains("OpenInstallerConfigurationFile.xml", Entries(pkg));
    }

    [Fact]
    public void SA7_OCResIsRemovedAndRecreated()
    {
        Write("/DiskC/OCRes/Common/Custom.xml", "<x/>");
        using (Wizard w = new Wizard())
        {
            w.Pick(EPageId.MAIN, (int)EOperation.OCRES_REMOVE);
            w.Press(Keys.F11);
            w.Press(Keys.F11);
            Assert.StartsWith("人機客製檔案移除完成", w.Finish);
        }
        // Removal empties OCRes completely, Common included.
        Assert.Empty(Directory.GetFileSystemEntries("/DiskC/OCRes"));
        // The maker layer back as drives.sh lays it out, for the tests that write their settings there.
        Directory.CreateDirectory("/DiskC/OCRes/Common");
    }

    [Fact]
    public void SA8_SettingFileArgumentIsAppliedInTheConstructor()
    {
        string dat = "/DiskC/OpenCNC/Data/Param.dat";
        byte[] saved = File.Exists(dat) ? File.ReadAllBytes(dat) : null;
        // Builds a parameter file of a 28-byte header plus 100 Int32 values. The word 0x28000040
        // goes at offset 0 and the count 100 at offset 8, and P42 sits at 28 + 42*4 = 196.
        byte[] fresh = new byte[28 + 100 * 4];
        BitConverter.GetBytes(0x28000040).CopyTo(fresh, 0);
        BitConverter.GetBytes(100).CopyTo(fresh, 8);
        File.WriteAllBytes(dat, fresh);
        Write("/USBDisk/Setting0.ini", "; test\nIPAddress=127.0.0.1\nEnableDHCP=0\nStatusOnTop=1\nP42=77\n");
        try
        {
            // Only constructing the form with the setting file is needed; it is disposed at once
            // and the settings are then read back.
            new frmSA(new string[] { @"\USBDISK\Setting0.ini" }).Dispose();
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(@"Comm\EMAC1\Parms\TCPIP"))
            {
                // IPAddress is stored as a multi-string, so it comes back as a one-element string
                // array.
                Assert.Equal(new[] { "127.0.0.1" }, (string[])k.GetValue("IPAddress"));
                Assert.Equal(0, k.GetValue("EnableDHCP"));
            }
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(@"software\microsoft\shell\OnTop"))
                Assert.Equal(1, k.GetValue("Default"));
            Assert.Equal(77, BitConverter.ToInt32(File.ReadAllBytes(dat), 28 + 42 * 4));
        }
        finally
        {
            File.Delete("/USBDisk/Setting0.ini");
            // Puts the original Param.dat back, or removes the test file if there was none.
            if (saved != null) File.WriteAllBytes(dat, saved); else File.Delete(dat);
        }
    }

    [Fact]
    public void RestoreListsOnlyNamedBackupsAndRefusesAPackageWhoseCrcIsNotItsName()
    {
        // Three files are offered. A real package whose name does not match its CRC, an empty file
        // without the SB naming, and an empty backup with the naming but no readable content.
        Package("/USBDisk/Line1_SB_12345678.zip", "Calleno Cnc");
        Write("/USBDisk/other.zip", "");
        Write("/USBDisk/Line2_SB_00000000.zip", "");
        try
        {
            using (Wizard w = new Wizard())
            {
                w.Pick(EPageId.MAIN, (int)EOperation.SYSTEM_RESTORE);
                w.Press(Keys.F11);
                w.Pick(EPageId.SELECT_SB, (int)SB.SelectItem.RESTORE_FILE);
                w.Press(Keys.F11);
                // A backup whose info can't be read shows none.
                Choose(w, @"\USBDisk", "Line2_SB_00000000.zip");
                // Only names that follow the SB naming are listed, so other.zip must be absent.
                Assert.DoesNotContain("other.zip", Choose(w, @"\USBDisk", "Line1_SB_12345678.zip"));
                w.Press(Keys.F11);
                w.Press(Keys.F11);
                Assert.Equal("Warning: Package file fail.", w.Finish);
            }
            // Once the package is refused, nothing may be copied to DiskC under the name taken
            // from the file name.
            Assert.False(File.Exists("/DiskC/package_12345678.zip"));
        }
        finally
        {
            File.Delete("/USBDisk/Line1_SB_12345678.zip");
            File.Delete("/USBDisk/Line2_SB_00000000.zip");
            File.Delete("/USBDisk/other.zip");
        }
    }
}
