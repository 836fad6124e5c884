// Stands in for MI.OpenInstaller (the OpenInstaller package installer's library): Utility, PackageInfo, FileCrc32,
// CopyService, AutoRunSetting/RunSetting.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;

namespace MI.OpenInstaller.Utility
{
    public static class Utility
    {
        public enum EStrEncodeType { TYPE_UNICODE, TYPE_ANSI, TYPE_UTF8 }

        /// <summary>Opens the file as it is stored; the key names a file protection that is not applied here.</summary>
        public static StreamReader StreamReader(string path, string key) { return new StreamReader(path, true); }

        /// <summary>Sign and leading digits; stops at the first other character, 0 for none.</summary>
        public static int FastIntParse(string s)
        {
            int i = 0, v = 0;
            bool neg = s != null && s.Length > 0 && s[0] == '-';
            if (s != null && s.Length > 0 && (s[0] == '-' || s[0] == '+')) i++;
            for (; s != null && i < s.Length && s[i] >= '0' && s[i] <= '9'; i++) v = v * 10 + (s[i] - '0');
            return neg ? -v : v;
        }
        public static int IntParse(string s) { int v; return int.TryParse(s, out v) ? v : FastIntParse(s); }
        public static int IntParse(char c) { return IntParse(c.ToString()); }
        public static int IntParseWithTrim(string s) { return IntParse(s == null ? s : s.Trim()); }
        public static bool isNumber(string s) { return s != null && Regex.IsMatch(s, @"^[+-]?(\d+\.?\d*|\.\d+)$"); }
        public static bool isPositiveInt(string s) { return s != null && Regex.IsMatch(s, @"^\+?\d*[1-9]\d*$"); }
        public static bool isStrASCII(string s) { foreach (char c in s) if (c > 0x7F) return false; return true; }

        // A name read as one char per byte: UTF-8 when the bytes form valid UTF-8, else the ANSI code page.
        static byte[] Bytes(string s) { byte[] b = new byte[s.Length]; for (int i = 0; i < s.Length; i++) b[i] = (byte)s[i]; return b; }
        public static EStrEncodeType GetStrEncodeType(string s)
        {
            foreach (char c in s) if (c > 0xFF) return EStrEncodeType.TYPE_UNICODE;
            try { new UTF8Encoding(false, true).GetString(Bytes(s)); return EStrEncodeType.TYPE_UTF8; }
            catch (ArgumentException) { return EStrEncodeType.TYPE_ANSI; }
        }
        public static string StrUTF8ToUnicode(string s) { return Encoding.UTF8.GetString(Bytes(s)); }
        public static string StrANSIToUnicode(string s) { return Encoding.Default.GetString(Bytes(s)); }
    }
}

namespace MI.OpenInstaller
{
    public static class FileCrc32
    {
        static readonly uint[] table = new uint[256];
        static FileCrc32()
        {
            for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; table[n] = c; }
        }
        /// <summary>CRC-32 (zip polynomial) of the whole file.</summary>
        public static uint GetFileCrc32(string path)
        {
            uint crc = 0xFFFFFFFFu;
            byte[] buf = new byte[65536];
            using (FileStream fs = File.OpenRead(path))
                for (int n; (n = fs.Read(buf, 0, buf.Length)) > 0;)
                    for (int i = 0; i < n; i++) crc = table[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            return ~crc;
        }
    }

    /// <summary>
    /// The Install element of a package: a zip that carries OpenInstallerConfigurationFile.xml at its root,
    /// &lt;OpenInstaller&gt;&lt;Install name version platform cpu model&gt;, as the project's backup and install code writes it.
    /// </summary>
    public class PackageInfo
    {
        public const string ConfigFile = "OpenInstallerConfigurationFile.xml";
        public string Name, Version, Platform, CPU, Model;

        public PackageInfo(string packageFile, bool checkSignature)
        {
            if (checkSignature && !CheckCrc32Signature(packageFile)) throw new InvalidDataException("CRC32 signature: " + packageFile);
            using (ZipFile zip = new ZipFile(packageFile))
            {
                ZipEntry entry = null;
                foreach (ZipEntry e in zip)
                    if (e.Name.Replace('\\', '/').TrimStart('/').Equals(ConfigFile, StringComparison.OrdinalIgnoreCase)) { entry = e; break; }
                if (entry == null) throw new FileNotFoundException(ConfigFile + " not in " + packageFile);
                XmlDocument doc = new XmlDocument();
                using (Stream s = zip.GetInputStream(entry)) doc.Load(s);
                XmlElement install = (XmlElement)doc.SelectSingleNode("/OpenInstaller/Install");
                if (install == null) throw new InvalidDataException("No Install element in " + packageFile);
                Name = Attr(install, "name"); Version = Attr(install, "version"); Platform = Attr(install, "platform");
                CPU = Attr(install, "cpu"); Model = Attr(install, "model");
            }
        }
        static string Attr(XmlElement e, string name) { return e.HasAttribute(name) ? e.GetAttribute(name) : null; }

        /// <summary>True when the file's CRC-32, as 8 hex digits, is part of its name (name_CRC.zip).</summary>
        public static bool CheckCrc32Signature(string packageFile)
        {
            return Path.GetFileName(packageFile).ToUpper().Contains(string.Format("{0:X8}", FileCrc32.GetFileCrc32(packageFile)));
        }
    }

    public static class CopyService
    {
        public static class Progress
        {
            /// <summary>Finish states of a copy; Ok is 0, the value of a finished transfer.</summary>
            public static class CopyStatus { public const int Ok = 0; }
        }
    }

    public class RunSetting
    {
        public string FileName = "", CommandLine = "";
    }

    /// <summary>The programs started after boot, in order, kept in HKLM\Software\OpenInstaller\AutoRun as values "0", "1"... of {file, command line}.</summary>
    public class AutoRunSetting
    {
        const string KeyName = @"Software\OpenInstaller\AutoRun";
        static RegistryKey Key() { return Registry.LocalMachine.CreateSubKey(KeyName); }

        public int Count { get { using (RegistryKey k = Key()) return k.ValueCount; } }

        public RunSetting Get(int index)
        {
            using (RegistryKey k = Key())
            {
                string[] v = k.GetValue(index.ToString()) as string[];
                if (v == null) throw new ArgumentOutOfRangeException("index");
                return new RunSetting { FileName = v[0], CommandLine = v.Length > 1 ? v[1] : "" };
            }
        }

        public void Add(RunSetting r)
        {
            using (RegistryKey k = Key()) k.SetValue(k.ValueCount.ToString(), new string[] { r.FileName, r.CommandLine }, RegistryValueKind.MultiString);
        }

        public void Delete(int index)
        {
            using (RegistryKey k = Key())
            {
                int n = k.ValueCount;
                if (index < 0 || index >= n) throw new ArgumentOutOfRangeException("index");
                for (int i = index; i < n - 1; i++) k.SetValue(i.ToString(), k.GetValue((i + 1).ToString()), RegistryValueKind.MultiString);
                k.DeleteValue((n - 1).ToString());
            }
        }
    }
}
