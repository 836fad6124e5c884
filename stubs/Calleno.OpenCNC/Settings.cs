// Stand-in for the controller SDK Calleno.OpenCNC: the stand-in's own settings, read from OpenCNC.ini
// beside the assembly ("key=value" lines, '#' comments). Keys: LookupDirs.<name>, Model, MachineType,
// ServerPort, RapidFeed, Param.<n> (defaults while no Param.dat exists), Users (sign-in file).
using System;
using System.Collections.Generic;
using System.IO;

namespace Calleno.OpenCNC
{
    internal static class OcSettings
    {
        static Dictionary<string, string> map;

        internal static Dictionary<string, string> All
        {
            get
            {
                if (map != null) return map;
                var m = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // CodeBase: the assembly's own folder even when a test runner shadow-copies it.
                string f = Path.Combine(Path.GetDirectoryName(new Uri(typeof(OcSettings).Assembly.CodeBase).LocalPath), "OpenCNC.ini");
                if (File.Exists(f))
                    foreach (string l in File.ReadAllLines(f))
                    {
                        int k = l.IndexOf('=');
                        if (k > 0 && !l.StartsWith("#")) m[l.Substring(0, k).Trim()] = l.Substring(k + 1).Trim();
                    }
                return map = m;
            }
        }

        internal static string Get(string key, string def = "")
        {
            string v;
            return All.TryGetValue(key, out v) ? v : def;
        }

        internal static int Int(string key, int def) { int v; return int.TryParse(Get(key), out v) ? v : def; }

        // A device path (\DiskC\...) as this host's file system sees it.
        internal static string Host(string p)
        {
            return Path.DirectorySeparatorChar == '/' ? p.Replace('\\', '/') : p;
        }
    }
}
