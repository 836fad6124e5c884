// Stand-in for the controller SDK's OCLadder control (Calleno.OpenCNC.Forms): ladder viewer with address search.
//
// Ladder file (plain text): one rung per line, instruction/address pairs, e.g. "LD I12 ANDNOT C3 OUT O5";
// "#" starts a comment line. PutLadderXml reads <Ladder File="path of the ladder file">
// <Comment Address="I12">long comment</Comment>...</Ladder> (File relative to the XML's folder or absolute).
// Arrow keys move between cells (addresses); while RefreshEnabled, I/O/C/S/A cells show their bit state (*).
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.OpenCNC.Forms
{
    public class OCLadder : ListBox
    {
        public delegate void OnFocusChangedEventHandler(object sender, OnFocusChangedEventArgs e);
        public class OnFocusChangedEventArgs : EventArgs
        {
            public string FocusCellName;
            public OnFocusChangedEventArgs(string cell) { FocusCellName = cell; }
        }
        public event OnFocusChangedEventHandler OnFocusChanged;

        readonly List<string[]> m_Rungs = new List<string[]>();
        readonly Dictionary<string, string> m_Comments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Timer m_Timer = new Timer { Interval = 500 };
        int m_Cell;
        bool m_Rendering;
        string m_Find = "";

        public OCLadder()
        {
            Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 10f);
            m_Timer.Tick += delegate { Render(); };
            SelectedIndexChanged += delegate { if (!m_Rendering) { m_Cell = 0; FocusChanged(); } };
        }

        public bool RefreshEnabled { get { return m_Timer.Enabled; } set { m_Timer.Enabled = value; } }

        public void PutLadderXml(string xmlFile)
        {
            if (!File.Exists(xmlFile)) return;
            var doc = new XmlDocument();
            doc.Load(xmlFile);
            m_Comments.Clear();
            foreach (XmlElement c in doc.DocumentElement.SelectNodes("Comment")) m_Comments[c.GetAttribute("Address")] = c.InnerText;
            string f = doc.DocumentElement.GetAttribute("File");
            if (f.Length > 0) Reload(Path.IsPathRooted(f) ? f : Path.Combine(Path.GetDirectoryName(xmlFile), f));
        }

        public void Reload(string ladFile)
        {
            m_Rungs.Clear();
            if (File.Exists(ladFile))
                foreach (string l in File.ReadAllLines(ladFile))
                    if (l.Trim().Length > 0 && !l.TrimStart().StartsWith("#"))
                        m_Rungs.Add(l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            Render();
        }

        public string GetCurrentCellLongComment(string cell) { string s; return m_Comments.TryGetValue(cell, out s) ? s : ""; }

        /// <summary>Finds the address from the rung after the selected one; 1 when found, 0 when not.</summary>
        public int Find(string address) { m_Find = address.Trim(); return Search(1, SelectedIndex); }
        public int FindNext() { return Search(1, SelectedIndex); }
        public int FindPrev() { return Search(-1, SelectedIndex); }

        int Search(int step, int from)
        {
            int n = m_Rungs.Count;
            if (m_Find.Length == 0) return 0;
            for (int k = 1; k <= n; k++)
            {
                int r = ((from < 0 ? (step > 0 ? -1 : 0) : from) + step * k % n + n) % n;
                int c = Array.FindIndex(Cells(r), x => x.Equals(m_Find, StringComparison.OrdinalIgnoreCase));
                if (c >= 0) { SelectedIndex = r; m_Cell = c; FocusChanged(); return 1; }
            }
            return 0;
        }

        string[] Cells(int rung) { return Array.FindAll(m_Rungs[rung], t => char.IsLetter(t[0]) && t.Length > 1 && char.IsDigit(t[t.Length - 1])); }

        void FocusChanged()
        {
            if (SelectedIndex < 0 || OnFocusChanged == null) return;
            string[] c = Cells(SelectedIndex);
            OnFocusChanged(this, new OnFocusChangedEventArgs(m_Cell < c.Length ? c[m_Cell] : ""));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (SelectedIndex >= 0 && (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right))
            {
                int n = Cells(SelectedIndex).Length;
                if (n > 0) m_Cell = (m_Cell + (e.KeyCode == Keys.Right ? 1 : n - 1)) % n;
                FocusChanged();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        void Render()
        {
            m_Rendering = true;
            if (Items.Count != m_Rungs.Count) { Items.Clear(); foreach (var r in m_Rungs) Items.Add(""); }
            for (int r = 0; r < m_Rungs.Count; r++)
            {
                string s = "";
                foreach (string t in m_Rungs[r]) s += t + (Array.IndexOf(Cells(r), t) >= 0 ? State(t) : "") + " ";
                s = string.Format("{0,4}  {1}", r + 1, s);
                if ((string)Items[r] != s) Items[r] = s;
            }
            m_Rendering = false;
        }

        string State(string addr)
        {
            int n;
            if (!m_Timer.Enabled || !int.TryParse(addr.Substring(1), out n)) return "";
            try
            {
                switch (char.ToUpperInvariant(addr[0]))
                {
                    case 'C': return Cnc.PLC.CBit[n] != 0 ? "*" : "";
                    case 'S': return Cnc.PLC.SBit[n] != 0 ? "*" : "";
                }
            }
            catch (Exception) { }
            return "";
        }
    }
}
