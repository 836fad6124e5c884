// Stand-in for the controller SDK Calleno.OpenCNC: ResMap, the string tables of the resource tree.
// Tables: <root>\Common\String.txt and <root>\<lang>\String.txt (lang ENU, CHT for Locale 1, CHS for
// Locale 119), lines "Key=Value" ("\n" in a value is a line break). Roots: the Std root
// (LookupDirs Shared + StdMMIResource) and every AddRes root; a later root wins. Unknown keys give the key.
using System;
using System.Collections.Generic;
using System.IO;

namespace Calleno.OpenCNC
{
    public static class ResMap
    {
        static readonly List<string> roots = new List<string> { Cnc.LookupDirs("Shared") + "\\" + Cnc.LookupDirs("StdMMIResource") };
        static Dictionary<string, string> map;
        static int locale;

        public static int Locale { get { return locale; } set { locale = value; map = null; } }

        static string Lang { get { return locale == 1 ? "CHT" : locale == 119 ? "CHS" : "ENU"; } }

        public static string LocaleDirectory { get { return roots[0] + "\\" + Lang; } }
        public static string CommonDirectory { get { return roots[0] + "\\Common"; } }

        public static void AddRes(string root)
        {
            if (!roots.Contains(root)) roots.Add(root);
            map = null;
        }

        static Dictionary<string, string> Map
        {
            get
            {
                if (map != null) return map;
                var m = new Dictionary<string, string>();
                foreach (string r in roots)
                    foreach (string d in new[] { "Common", Lang })
                    {
                        string f = OcSettings.Host(r + "\\" + d + "\\String.txt");
                        if (!File.Exists(f)) continue;
                        foreach (string l in File.ReadAllLines(f))
                        {
                            int k = l.IndexOf('=');
                            if (k > 0) m[l.Substring(0, k).Trim()] = l.Substring(k + 1).Replace("\\n", "\n");
                        }
                    }
                return map = m;
            }
        }

        public static string Lookup(string key)
        {
            string v;
            return key != null && Map.TryGetValue(key, out v) ? v : key;
        }

        // Strings of the kernel (alarm texts): null when the table has none.
        public static string RemoteLookup(string key)
        {
            string v;
            return key != null && Map.TryGetValue(key, out v) ? v : null;
        }
    }
}
