// Stand-in for the controller SDK's (Calleno.OpenCNC) shared form types: ActionEventArgs, InputBox, ComponentApi, XMLDB.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;

namespace Calleno.OpenCNC.Forms
{
    /// <summary>An indexed property (obj.Prop[key]) of the controls.</summary>
    public class OCIndexer<K, T>
    {
        readonly Func<K, T> m_Get; readonly Action<K, T> m_Set;
        public OCIndexer(Func<K, T> get, Action<K, T> set) { m_Get = get; m_Set = set; }
        public T this[K key] { get { return m_Get(key); } set { m_Set(key, value); } }
    }

    public class ActionEventArgs : EventArgs
    {
        public string Action;
        public ActionEventArgs(string action) { Action = action; }
    }

    /// <summary>Modal one-line input dialog; the text typed is left in InputValue.</summary>
    public static class InputBox
    {
        public static string InputValue = "";
        static char m_Pwd;
        public static void SetPasswordChar(char c) { m_Pwd = c; }
        public static DialogResult Show(string prompt, string title) { return Show(prompt, title, ""); }
        public static DialogResult Show(string prompt, string title, string defValue)
        {
            using (var f = new MMITool.Input.InputBoxForm(prompt, title, defValue, m_Pwd))
            {
                DialogResult r = f.ShowDialog();
                InputValue = r == DialogResult.OK ? f.Value : "";
                return r;
            }
        }
    }
}

namespace Calleno.OpenCNC.Forms.MMITool.Input
{
    public class InputBoxForm : Form
    {
        TextBox m_Box = new TextBox();
        public string Value { get { return m_Box.Text; } }
        public InputBoxForm(string prompt, string title, string defValue, char pwd)
        {
            Text = title; FormBorderStyle = FormBorderStyle.FixedDialog; StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 110); KeyPreview = true;
            Controls.Add(new Label { Text = prompt, Location = new Point(8, 8), Size = new Size(344, 20) });
            m_Box.Location = new Point(8, 32); m_Box.Width = 344; m_Box.Text = defValue; m_Box.PasswordChar = pwd;
            Controls.Add(m_Box);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(196, 72) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(276, 72) };
            Controls.Add(ok); Controls.Add(cancel); AcceptButton = ok; CancelButton = cancel;
        }
    }
}

namespace Calleno.OpenCNC
{
    public static class ComponentApi
    {
        /// <summary>"r,g,b" (or a colour name) to a Color.</summary>
        public static Color StringColorToRGB(string s)
        {
            string[] p = s.Split(',');
            if (p.Length == 3) return Color.FromArgb(int.Parse(p[0].Trim()), int.Parse(p[1].Trim()), int.Parse(p[2].Trim()));
            Color c = Color.FromName(s.Trim());
            if (!c.IsKnownColor) throw new FormatException(s);
            return c;
        }
        public static void SetSimulationInfo(OCSimuView view, OCSimuView.EOpMode mode, string program, int groupID)
        {
            view.OpMode = mode; view.MainProgram = program; view.GroupID = groupID;
        }
        public static int GetCodePage() { return CultureInfo.CurrentCulture.TextInfo.ANSICodePage; }
    }

    /// <summary>Cycle data base: named cycles ("&lt;Cycle Name="n"&gt;...&lt;/Cycle&gt;") kept in memory and in
    /// DatabaseLocation\name.cyc files; a new cycle is copied from SchemaLocation\name.xml when that exists.</summary>
    public static class XMLDB
    {
        public static string DatabaseLocation = "", SchemaLocation = "";
        static Dictionary<string, string> m_Cycles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static readonly Regex CycleRx = new Regex("<Cycle\\s+Name=\"([^\"]*)\"\\s*(/>|>.*?</Cycle>)", RegexOptions.Singleline);

        static string FilePath(string name)
        {
            if (!name.EndsWith(".cyc", StringComparison.OrdinalIgnoreCase)) name += ".cyc";
            return Path.IsPathRooted(name) ? name : Path.Combine(DatabaseLocation, name);
        }
        public static void putCycleData(string xml)
        {
            foreach (Match m in CycleRx.Matches(xml)) m_Cycles[m.Groups[1].Value] = m.Value;
        }
        public static string getCycleData(string name)
        {
            string s;
            return m_Cycles.TryGetValue(name, out s) ? s : "<Cycle Name=\"" + name + "\"/>";
        }
        public static void newCycleData(string name)
        {
            string schema = Path.Combine(SchemaLocation, name + ".xml");
            m_Cycles.Remove(name);
            if (File.Exists(schema)) putCycleData(File.ReadAllText(schema));
            if (!m_Cycles.ContainsKey(name)) m_Cycles[name] = "<Cycle Name=\"" + name + "\"/>";
        }
        public static bool loadCycleData(string file)
        {
            string p = FilePath(file);
            if (!File.Exists(p)) return false;
            putCycleData(File.ReadAllText(p));
            return true;
        }
        public static void saveCycleData(string file, string name)
        {
            File.WriteAllText(FilePath(file), getCycleData(name) + "\r\n");
        }
    }
}
