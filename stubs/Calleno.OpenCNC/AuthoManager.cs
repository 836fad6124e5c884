// Stand-in for the controller SDK Calleno.OpenCNC: AuthoManager, a plain sign-in with users and rights
// kept in the file named by Users in OpenCNC.ini, one user a line: name TAB password TAB action=value;...
// "U" is the built-in end user (empty password); "DEFAULT" (nobody logged in) has rights of its own and cannot
// log in. Rights: 0 closed; for "Edit..."
// actions (SetType.Both) 1 open; for others 1 display only, 2 open; an action without a value is open.
// Forgotten passwords are not reset by the stand-in (no reset key is accepted).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Calleno.OpenCNC
{
    public static class AuthActionTable
    {
        public enum SetType { OnOff = 0, Both = 1 }
    }

    public static class AuthoManager
    {
        public delegate void OnUserChangedEventHandler(string userName);
        public static event OnUserChangedEventHandler OnUserChanged;

        class User { public string Pwd = ""; public Dictionary<string, int> Rights = new Dictionary<string, int>(); }
        static Dictionary<string, User> users;
        static string current = "DEFAULT";
        static readonly Random rnd = new Random();

        static string FileName { get { return OcSettings.Host(OcSettings.Get("Users", "\\DiskC\\OpenCNC\\Data\\Users.txt")); } }

        static Dictionary<string, User> Users
        {
            get
            {
                if (users != null) return users;
                // Data\Autho.xml, put there by a restore of the authority data, replaces the users file.
                if (File.Exists(BackupFile)) { File.Copy(BackupFile, FileName, true); File.Delete(BackupFile); }
                users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase) { { "U", new User() }, { "DEFAULT", new User() } };
                if (File.Exists(FileName))
                    foreach (var f in File.ReadAllLines(FileName).Select(l => l.Split('\t')).Where(f => f.Length >= 2))
                    {
                        var u = users[f[0]] = new User { Pwd = f[1] };
                        if (f.Length > 2)
                            foreach (var r in f[2].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Split('=')))
                                u.Rights[r[0]] = int.Parse(r[1]);
                    }
                return users;
            }
        }

        static bool Save()
        {
            try
            {
                File.WriteAllLines(FileName, Users.Select(kv => kv.Key + "\t" + kv.Value.Pwd + "\t" + string.Join(";", kv.Value.Rights.Select(r => r.Key + "=" + r.Value))));
                return true;
            }
            catch (IOException) { return false; }
        }

        public static bool Init() { users = null; return Users.Count > 0 && (File.Exists(FileName) || Save()); }

        public static string CurrentUser { get { return current; } }

        static void Changed() { if (OnUserChanged != null) OnUserChanged(current); }

        public static AuthActionTable.SetType GetItemSetType(string action)
        {
            return action.StartsWith("Edit") ? AuthActionTable.SetType.Both : AuthActionTable.SetType.OnOff;
        }

        public static bool CheckActionValid(string action)
        {
            User u;
            int v;
            if (!Users.TryGetValue(current, out u) || !u.Rights.TryGetValue(action, out v)) return true;
            return v == (GetItemSetType(action) == AuthActionTable.SetType.Both ? 1 : 2);
        }

        public static List<string> GetActionList()
        {
            return Users.Values.SelectMany(u => u.Rights.Keys).Concat(OcSettings.Get("AuthActions").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)).Concat(new[] {
                "EditAcumPartCount", "EditAuthority", "EditAutoCenter", "EditAutoToolInpMode", "EditHSHPLevel", "EditHSHPParam",
                "EditKernelServer", "EditNetworkSet", "EditProgram", "EditRemoteServer", "EditRequiredPartCount", "EditSerialTuningParam",
                "EditSystemSet", "EditToolSet", "EditTotalAcumPartCount", "EditWorkPiece", "EditWorkShift" }).Distinct().OrderBy(a => a).ToList();
        }

        public static List<int> GetItemValue(string name, List<string> actions)
        {
            User u;
            if (!Users.TryGetValue(name, out u)) return null;
            int v;
            return actions.Select(a => u.Rights.TryGetValue(a, out v) ? v : GetItemSetType(a) == AuthActionTable.SetType.Both ? 1 : 2).ToList();
        }

        public static bool SetItemValue(string name, string action, int value, ref string msg)
        {
            User u;
            if (!Users.TryGetValue(name, out u)) { msg = ResMap.Lookup("Autho::Error"); return false; }
            u.Rights[action] = value;
            return Save();
        }

        public static bool LogIn(string name, string pwd, ref string msg)
        {
            User u;
            if (name == "DEFAULT" || !Users.TryGetValue(name ?? "", out u) || u.Pwd != (pwd ?? "")) { msg = ResMap.Lookup("Autho::LogInFail"); return false; }
            current = name;
            Changed();
            return true;
        }

        public static void LogOut() { current = "DEFAULT"; Changed(); }

        public static bool ChangePassword(string now, string pwd, string confirm, ref string msg)
        {
            User u;
            if (!Users.TryGetValue(current, out u) || u.Pwd != now || pwd != confirm) { msg = ResMap.Lookup("Autho::PasswordError"); return false; }
            u.Pwd = pwd;
            return Save();
        }

        public static string GetValidatedNumber(string name)
        {
            if (!Users.ContainsKey(name)) return "";
            return rnd.Next(100000, 999999).ToString();
        }

        public static bool ResetPassword(string name, string secNo, ref string msg)
        {
            msg = ResMap.Lookup("Autho::ResetFail");
            return false;
        }

        public static List<string> GetEndUserNameList() { return Users.Keys.Where(n => n != "U" && n != "DEFAULT").ToList(); }
        public static string GetUserPassword(string name) { User u; return Users.TryGetValue(name, out u) ? u.Pwd : ""; }
        // The backup takes (moves away) the file named here: a copy of the users file, Data\Autho.xml, where a restore puts it back.
        static string BackupFile { get { return Path.Combine(Path.GetDirectoryName(FileName), "Autho.xml"); } }
        public static string GetMakerBackupXml()
        {
            if (!Save()) return "";
            File.Copy(FileName, BackupFile, true);
            return BackupFile;
        }

        public static bool AddUser(string name)
        {
            if (string.IsNullOrEmpty(name) || Users.ContainsKey(name)) return false;
            Users[name] = new User();
            return Save();
        }

        public static bool CopyUser(string orig, string name)
        {
            User u;
            if (string.IsNullOrEmpty(name) || Users.ContainsKey(name) || !Users.TryGetValue(orig, out u)) return false;
            Users[name] = new User { Pwd = u.Pwd, Rights = new Dictionary<string, int>(u.Rights) };
            return Save();
        }

        public static bool DeleteUser(string name) { return name != "U" && name != "DEFAULT" && Users.Remove(name) && Save(); }

        public static bool SetUserName(string orig, string name, ref string msg)
        {
            User u;
            if (orig == "U" || orig == "DEFAULT" || string.IsNullOrEmpty(name) || Users.ContainsKey(name) || !Users.TryGetValue(orig, out u)) { msg = ResMap.Lookup("Autho::Error"); return false; }
            Users.Remove(orig);
            Users[name] = u;
            return Save();
        }

        public static bool SetUserPassword(string name, string pwd, ref string msg)
        {
            User u;
            if (!Users.TryGetValue(name, out u)) { msg = ResMap.Lookup("Autho::Error"); return false; }
            u.Pwd = pwd ?? "";
            return Save();
        }
    }
}
