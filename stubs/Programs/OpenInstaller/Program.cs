// Stands in for OpenInstaller.exe, the controller's package installer: "OpenInstaller.exe <package.zip> [program]"
// installs the package as its OpenInstallerConfigurationFile.xml says (each Directory: the zip entries under
// source go to destination, relative to the root; each WindowsRegistry RegValue: SetValue or DelKey), then
// starts the program.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Xml;
using Microsoft.Win32;

/// <summary>
/// Every path, the package, each zip entry and the program, goes through Linux, which turns a
/// backslash device path into a rooted slash path, so \DiskC\a\ becomes /DiskC/a.
/// </summary>
static class Program
{
    static string Linux(string cePath) { return "/" + cePath.Replace('\\', '/').Trim('/'); }

    static int Main(string[] args)
    {
        using (ZipArchive zip = ZipFile.OpenRead(Linux(args[0])))
        {
            XmlDocument doc = new XmlDocument();
            using (Stream s = zip.GetEntry("OpenInstallerConfigurationFile.xml").Open())
                doc.Load(s);
            foreach (XmlElement dir in doc.SelectNodes("/OpenInstaller/Install/Directory"))
            {
                string src = Linux(dir.GetAttribute("source")) + "/", dst = Linux(dir.GetAttribute("destination"));
                foreach (ZipArchiveEntry e in zip.Entries)
                {
                    string name = Linux(e.FullName);
                    if (e.Name.Length == 0 || !name.StartsWith(src, StringComparison.OrdinalIgnoreCase))
                        continue;
                    string target = dst + name.Substring(src.Length - 1);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    e.ExtractToFile(target, true);
                }
            }
            foreach (XmlElement rv in doc.SelectNodes("/OpenInstaller/WindowsRegistry/RegValue"))
            {
                RegistryKey root = rv.GetAttribute("key") == "HKEY_CURRENT_USER" ? Registry.CurrentUser : Registry.LocalMachine;
                if (rv.GetAttribute("action") == "DelKey")
                    root.DeleteSubKeyTree(rv.GetAttribute("subkey"), false);
                else
                    using (RegistryKey k = root.CreateSubKey(rv.GetAttribute("subkey")))
                        k.SetValue(rv.GetAttribute("name"), rv.GetAttribute("type") == "DWORD" ? (object)int.Parse(rv.GetAttribute("value")) : rv.GetAttribute("value"));
            }
        }
        if (args.Length > 1 && File.Exists(Linux(args[1])))
            Process.Start(Linux(args[1]));
        return 0;
    }
}
