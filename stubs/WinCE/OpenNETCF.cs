// Stands in for OpenNETCF (Smart Device Framework): Win32.RegistryKey over Mono's registry, Diagnostics.FileVersionInfo.
using System;
using W = Microsoft.Win32;

namespace OpenNETCF.Win32
{
    public class RegistryKey : IDisposable
    {
        readonly W.RegistryKey key;
        readonly string name;
        readonly bool isRoot;

        /// <summary>
        /// Only the hive handles of HKEY_CLASSES_ROOT, HKEY_CURRENT_USER and HKEY_USERS are told
        /// apart here. Any other handle, HKEY_CURRENT_CONFIG included, opens HKEY_LOCAL_MACHINE in
        /// this stub, whereas OpenNETCF opens the hive that the handle names.
        /// </summary>
        internal RegistryKey(uint hKey, string name, bool writable, bool isRoot)
            : this(hKey == 0x80000000u ? W.Registry.ClassesRoot : hKey == 0x80000001u ? W.Registry.CurrentUser
                  : hKey == 0x80000003u ? W.Registry.Users : W.Registry.LocalMachine, name, isRoot) { }

        RegistryKey(W.RegistryKey key, string name, bool isRoot) { this.key = key; this.name = name; this.isRoot = isRoot; }

        public string Name { get { return name; } }
        public int ValueCount { get { return key.ValueCount; } }
        public int SubKeyCount { get { return key.SubKeyCount; } }
        public string[] GetValueNames() { return key.GetValueNames(); }
        public string[] GetSubKeyNames() { return key.GetSubKeyNames(); }

        public RegistryKey OpenSubKey(string subKey) { return OpenSubKey(subKey, false); }
        public RegistryKey OpenSubKey(string subKey, bool writable) { return Wrap(key.OpenSubKey(subKey.Trim('\\'), writable), subKey); }
        public RegistryKey CreateSubKey(string subKey) { return Wrap(key.CreateSubKey(subKey.Trim('\\')), subKey); }
        RegistryKey Wrap(W.RegistryKey k, string sub) { return k == null ? null : new RegistryKey(k, name + "\\" + sub.Trim('\\'), false); }

        // Value names are case-insensitive on CE; Mono keeps them case-sensitive.
        string Find(string value)
        {
            return Array.Find(key.GetValueNames(), n => string.Equals(n, value, StringComparison.OrdinalIgnoreCase)) ?? value;
        }
        public object GetValue(string value) { return key.GetValue(Find(value)); }
        public void SetValue(string value, object data) { key.SetValue(Find(value), data); }

        /// <summary>Registry type of a value ("DWORD", "SZ", "MULTI_SZ", "BINARY"...), null when absent.</summary>
        public string GetType(string value)
        {
            value = Find(value);
            if (key.GetValue(value) == null) return null;
            switch (key.GetValueKind(value))
            {
                case W.RegistryValueKind.DWord: return "DWORD";
                case W.RegistryValueKind.QWord: return "QWORD";
                case W.RegistryValueKind.MultiString: return "MULTI_SZ";
                case W.RegistryValueKind.ExpandString: return "EXPAND_SZ";
                case W.RegistryValueKind.Binary: return "BINARY";
                default: return "SZ";
            }
        }

        /// <summary>A value of the CNC key Software\Calleno\OpenCNC\CNC below this key, "" when absent.</summary>
        public string GetCNCKeyValue(string value)
        {
            RegistryKey cnc = OpenSubKey(@"Software\Calleno\OpenCNC\CNC");
            if (cnc == null) return "";
            object o = cnc.GetValue(value);
            cnc.Close();
            return o == null ? "" : o.ToString();
        }

        public void Flush() { key.Flush(); }
        public void Close() { if (!isRoot) key.Close(); }
        public void Dispose() { Close(); }
    }
}

namespace OpenNETCF.Diagnostics
{
    public class FileVersionInfo
    {
        readonly System.Diagnostics.FileVersionInfo info;
        FileVersionInfo(System.Diagnostics.FileVersionInfo info) { this.info = info; }
        public static FileVersionInfo GetVersionInfo(string fileName) { return new FileVersionInfo(System.Diagnostics.FileVersionInfo.GetVersionInfo(fileName)); }
        public int FileMajorPart { get { return info.FileMajorPart; } }
        public int FileMinorPart { get { return info.FileMinorPart; } }
        public int FileBuildPart { get { return info.FileBuildPart; } }
        public int FilePrivatePart { get { return info.FilePrivatePart; } }
    }
}
