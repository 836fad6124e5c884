// Stand-in for the controller SDK's OCCycleEdit control (Calleno.OpenCNC.Forms): a page (as OCBrowser) above a
// list of cycle lines. A line is "<Cycle Name="n"><Field Name="f" Value="v"/>...</Cycle>"; in Edit mode the page
// input named like a field shows and changes that field of the selected line.
// Cycle file: <CycleFile><Header>header text or XML</Header><Lines>one Cycle element per line</Lines></CycleFile>.
// A new line is copied from the <Cycle Name="n"> of the CycleSchema files (a path, wildcards allowed).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.OpenCNC.Forms
{
    /// <summary>
    /// Keeps cycle lines as XML strings and mirrors them into a list box placed below the page,
    /// rebuilding each entry as the cycle name followed by its field values joined by " | ".
    /// InsertCycle, DeleteCycle, the LineXml setter and field edits first copy the lines and header
    /// into a single undo snapshot and set Modify, which Undo restores once. In Edit mode,
    /// selecting a line fills the page inputs named after its fields, and a changed input writes
    /// its value back into the selected line. SaveCycleFile writes the header unescaped when it
    /// parses as element content, and escaped otherwise.
    /// </summary>
    public class OCCycleEdit : OCBrowser
    {
        public enum EOpMode { Edit, Browser, Monitor }

        readonly List<string> m_Lines = new List<string>();
        List<string> m_Undo;
        string m_UndoHeader;
        readonly ListBox m_List = new ListBox { IntegralHeight = false };
        public string Header = "", CycleSchema = "";
        public bool Modify;
        public EOpMode OpMode = EOpMode.Browser;

        public OCCycleEdit()
        {
            Controls.Add(m_List);
            m_List.SelectedIndexChanged += delegate { ShowFields(); };
            m_List.KeyDown += (s, e) => OnKeyDown(e);
            OnValueChanged += (s, e) => PutField(e.ComponentName);
            OnPageLoad += delegate { Layout2(); };
        }

        public int Length { get { return m_Lines.Count; } }
        public int LineNo { get { return m_List.SelectedIndex; } set { if (value >= 0 && value < m_Lines.Count) m_List.SelectedIndex = value; } }
        public int TopLine { get { return m_List.TopIndex; } set { m_List.TopIndex = Math.Max(0, value); } }
        public bool UseExtendInputs { get { return m_Root != null && m_Root.GetAttribute("UseExtendInputs").Equals("true", StringComparison.OrdinalIgnoreCase); } }
        public OCIndexer<int, string> LineXml { get { return new OCIndexer<int, string>(i => m_Lines[i], (i, v) => { Save(); m_Lines[i] = v; Show(); }); } }

        public void InsertCycle(int index, string name)
        {
            Save();
            m_Lines.Insert(Math.Max(0, Math.Min(index, m_Lines.Count)), Template(name));
            Show();
        }
        public void DeleteCycle(int index)
        {
            if (index < 0 || index >= m_Lines.Count) return;
            Save();
            m_Lines.RemoveAt(index);
            Show();
        }
        public void Undo()
        {
            if (m_Undo == null) return;
            m_Lines.Clear(); m_Lines.AddRange(m_Undo); Header = m_UndoHeader; m_Undo = null;
            Show();
        }

        public void NewCycleFile(string path) { m_Lines.Clear(); Header = ""; m_Undo = null; Modify = false; Show(); }
        public void LoadCycleFile(string path)
        {
            NewCycleFile(path);
            if (!File.Exists(path)) return;
            var doc = new XmlDocument();
            doc.Load(path);
            XmlNode h = doc.DocumentElement.SelectSingleNode("Header");
            if (h != null) Header = h.SelectSingleNode("*") != null ? h.InnerXml : h.InnerText;
            foreach (XmlNode n in doc.DocumentElement.SelectNodes("Lines/*")) m_Lines.Add(n.OuterXml);
            Show();
        }
        public void SaveCycleFile(string path)
        {
            string h = Header;
            try { new XmlDocument().LoadXml("<h>" + h + "</h>"); } catch (XmlException) { h = SecurityElement.Escape(h); }
            File.WriteAllText(path, "<CycleFile>\r\n<Header>" + h + "</Header>\r\n<Lines>\r\n" + string.Join("\r\n", m_Lines.ToArray()) + "\r\n</Lines>\r\n</CycleFile>\r\n");
            Modify = false;
        }

        string Template(string name)
        {
            string dir = Path.GetDirectoryName(CycleSchema), pat = Path.GetFileName(CycleSchema);
            if (dir != null && pat.Length > 0 && Directory.Exists(dir))
                foreach (string f in Directory.GetFiles(dir, pat))
                {
                    Match m = Regex.Match(File.ReadAllText(f), "<Cycle\\s+Name=\"" + Regex.Escape(name) + "\"\\s*(/>|>.*?</Cycle>)", RegexOptions.Singleline);
                    if (m.Success) return m.Value;
                }
            return "<Cycle Name=\"" + name + "\"/>";
        }

        void Save() { m_Undo = new List<string>(m_Lines); m_UndoHeader = Header; Modify = true; }

        static XmlElement Parse(string line)
        {
            var d = new XmlDocument();
            try { d.LoadXml(line); return d.DocumentElement; } catch (XmlException) { return null; }
        }

        void Show()
        {
            int sel = m_List.SelectedIndex;
            m_List.BeginUpdate();
            m_List.Items.Clear();
            foreach (string l in m_Lines)
            {
                XmlElement e = Parse(l);
                var vals = new List<string>();
                if (e != null) foreach (XmlElement f in e.SelectNodes("Field")) vals.Add(f.GetAttribute("Value"));
                m_List.Items.Add(e == null ? l : (e.GetAttribute("Name") + ": " + string.Join(" | ", vals.ToArray())));
            }
            m_List.EndUpdate();
            if (m_Lines.Count > 0) m_List.SelectedIndex = Math.Max(0, Math.Min(sel, m_Lines.Count - 1));
            Layout2();
        }

        void ShowFields()
        {
            XmlElement e = LineNo >= 0 ? Parse(m_Lines[LineNo]) : null;
            if (e == null || OpMode != EOpMode.Edit) return;
            foreach (XmlElement f in e.SelectNodes("Field")) ComponentProperty[f.GetAttribute("Name") + ".Value"] = f.GetAttribute("Value");
        }

        void PutField(string comp)
        {
            XmlElement e = LineNo >= 0 && OpMode == EOpMode.Edit ? Parse(m_Lines[LineNo]) : null;
            XmlElement f = e == null ? null : (XmlElement)e.SelectSingleNode("Field[@Name='" + comp.Replace("'", "") + "']");
            if (f == null) return;
            Save();
            f.SetAttribute("Value", ComponentProperty[comp + ".Value"]);
            m_Lines[LineNo] = e.OuterXml;
            Show();
        }

        void Layout2()
        {
            int top = PageHeight > 0 ? (int)(PageHeight * VStretch) : 0;
            m_List.SetBounds(0, top, Width, Math.Max(0, Height - top));
        }
        protected override void OnResize(EventArgs e) { base.OnResize(e); Layout2(); }
        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); if (OpMode != EOpMode.Edit) m_List.Focus(); }
    }
}
