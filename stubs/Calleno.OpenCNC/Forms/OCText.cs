// Stand-in for the controller SDK's OCText control (Calleno.OpenCNC.Forms): NC program viewer/editor over a RichTextBox.
// Positions (SelectionStart, Find) are packed as line * 256 + column, as the callers compute them. Outside the
// Edit mode, setting LineNo selects (highlights) that line.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Calleno.OpenCNC.Forms
{
    public class OCText : RichTextBox
    {
        public enum EOpMode { Browser, Edit, LAYOUT, Online, Play, ReadOnly, Text, opmEdit = Edit, opmSelect = Browser }

        public event EventHandler OnSelChanged;
        public Color BarColor = Color.Yellow, ModifyColor = Color.Red, ErrCodeColor = Color.Red;
        EOpMode m_Mode = EOpMode.Browser;
        bool m_Editable = true;
        string m_File = "", m_Start = "BOF", m_End = "EOF";
        int m_StartLine;
        readonly List<Tuple<string, bool, Color>> m_Keys = new List<Tuple<string, bool, Color>>();
        static readonly Encoding Enc = new UTF8Encoding(false);

        readonly Timer m_Edit = new Timer { Interval = 1000 };

        public OCText()
        {
            WordWrap = false; DetectUrls = false; HideSelection = false; ReadOnly = true;
            SelectionChanged += delegate { if (OnSelChanged != null) OnSelChanged(this, EventArgs.Empty); };
            m_Edit.Tick += delegate { SyncEdit(); };
        }

        /// <summary>In Edit mode the control holds the kernel's edit program (NcFiles\Cnc.EditProgramName): it is
        /// loaded when the mode is set, when the control is shown and when the name changes.</summary>
        void SyncEdit()
        {
            m_Edit.Enabled = m_Mode == EOpMode.Edit && Visible;
            if (!m_Edit.Enabled || string.IsNullOrEmpty(Cnc.EditProgramName)) return;
            string path = Cnc.LookupDirs("NcFiles") + "\\" + Cnc.EditProgramName;
            if (File.Exists(path) && !Same(path, m_File)) LoadFile(path);
        }
        static bool Same(string a, string b)
        {
            return a.Replace('/', '\\').TrimStart('\\').Equals(b.Replace('/', '\\').TrimStart('\\'), StringComparison.OrdinalIgnoreCase);
        }
        protected override void OnVisibleChanged(EventArgs e) { base.OnVisibleChanged(e); SyncEdit(); }

        string[] m_Cache;
        string[] L { get { return m_Cache ?? (m_Cache = Lines); } }
        protected override void OnTextChanged(EventArgs e) { m_Cache = null; base.OnTextChanged(e); }

        public EOpMode OpMode { get { return m_Mode; } set { m_Mode = value; ApplyMode(); SyncEdit(); } }
        public bool isEditable { get { return m_Editable; } set { m_Editable = value; ApplyMode(); } }
        void ApplyMode() { ReadOnly = !(m_Editable && m_Mode == EOpMode.Edit); }

        public string FileName { get { return m_File; } }
        /// <summary>File line of the first line shown (non-zero when loaded from a start mark such as "$2").</summary>
        public int StartLine { get { return m_StartLine; } }
        public int LineCount { get { return L.Length; } }
        public OCIndexer<int, string> LineText { get { return new OCIndexer<int, string>(i => { var l = L; return i >= 0 && i < l.Length ? l[i] : ""; }, null); } }
        public int LineNo
        {
            get { return GetLineFromCharIndex(base.SelectionStart); }
            set { Go(value, 0, ReadOnly ? -1 : 0); ScrollToCaret(); }
        }
        public int Col { get { return base.SelectionStart - Math.Max(0, GetFirstCharIndexFromLine(LineNo)); } }
        public new int SelectionStart
        {
            get { return LineNo * 256 + Col; }
            set { Go(value < 0 ? 0 : value / 256, value < 0 ? 0 : value % 256, 0); }
        }
        /// <summary>Packed like SelectionStart: 256 takes the rest of the line and its line break.</summary>
        public new int SelectionLength
        {
            get { string t = Text; int s = base.SelectionStart; return Packed(t, s + SelectedText.Length) - Packed(t, s); }
            set { int s = base.SelectionStart; Select(s, Math.Max(s, Index(SelectionStart + Math.Max(0, value))) - s); }
        }
        /// <summary>A carriage return in the text put in is a line break, as the panel's Enter key gives it. Mono
        /// repaints none of the lines that a line break put in moves down, so the whole text is repainted.</summary>
        public string SelectionText { get { return SelectedText; } set { SelectedText = value.Replace("\r\n", "\n").Replace('\r', '\n'); Invalidate(); } }

        void Go(int line, int col, int len)
        {
            string[] l = L;
            line = Math.Max(0, Math.Min(line, l.Length - 1));
            int start = l.Length == 0 ? 0 : GetFirstCharIndexFromLine(line) + Math.Min(col, l[line].Length);
            Select(start, len < 0 && l.Length > 0 ? l[line].Length : Math.Max(0, len));
        }
        static int Packed(string text, int index)
        {
            int line = 0, ls = 0;
            for (int i = 0; i < index; i++) if (text[i] == '\n') { line++; ls = i + 1; }
            return line * 256 + index - ls;
        }
        int Index(int packed)
        {
            string[] l = L;
            int line = packed / 256;
            if (line >= l.Length) return TextLength;
            return GetFirstCharIndexFromLine(line) + Math.Min(packed % 256, l[line].Length);
        }

        /// <summary>Finds s from the packed position start up to end; selects the match and returns its packed position, or -1.</summary>
        public int Find(string s, int start, int end)
        {
            string t = Text;
            int from = Index(Math.Max(0, start)), to = end == int.MaxValue ? t.Length : Index(end);
            int i = from >= t.Length ? -1 : t.IndexOf(s, from, StringComparison.Ordinal);
            if (i < 0 || i + s.Length > to) return -1;
            Select(i, s.Length);
            return Packed(t, i);
        }
        /// <summary>Line index of the block with sequence number N&lt;no&gt;, or -1.</summary>
        public int FindNCode(int no)
        {
            string[] l = L;
            for (int i = 0; i < l.Length; i++)
            {
                string s = l[i].TrimStart();
                if (s.Length < 2 || char.ToUpperInvariant(s[0]) != 'N') continue;
                int k = 1;
                while (k < s.Length && char.IsDigit(s[k])) k++;
                int n;
                if (k > 1 && int.TryParse(s.Substring(1, k - 1), out n) && n == no) return i;
            }
            return -1;
        }

        public void AddKeyword(string word, bool isPrefix, Color color) { m_Keys.Add(Tuple.Create(word, isPrefix, color)); }

        public new void LoadFile(string path) { LoadFile(path, "BOF", "EOF"); }
        /// <summary>Loads the lines of the file from the line starting with startMark ("BOF" = first line) up to
        /// the line before the one starting with endMark ("EOF" = end).</summary>
        public void LoadFile(string path, string startMark, string endMark)
        {
            m_File = path; m_Start = startMark; m_End = endMark;
            string[] all = File.Exists(path) ? File.ReadAllText(path, Enc).Replace("\r\n", "\n").Split('\n') : new string[0];
            int s, e;
            Range(all, out s, out e);
            m_StartLine = s;
            Text = string.Join("\n", all, s, e - s);
            Colour();
            Modified = false;
            Select(0, 0);
        }
        void Range(string[] all, out int s, out int e)
        {
            s = m_Start == "BOF" ? 0 : Array.FindIndex(all, x => x.TrimStart().StartsWith(m_Start));
            if (s < 0) s = all.Length;
            int from = s;
            e = m_End == "EOF" ? all.Length : Array.FindIndex(all, from + (m_Start == "BOF" ? 0 : 1), x => x.TrimStart().StartsWith(m_End));
            if (e < 0) e = all.Length;
        }
        public void ReloadFile() { LoadFile(m_File, m_Start, m_End); }

        /// <summary>Saves the text; when it was loaded from part of this same file, only that part of the file is replaced.</summary>
        public new void SaveFile(string path)
        {
            var lines = new List<string>(Lines);
            if (path == m_File && File.Exists(path) && (m_Start != "BOF" || m_End != "EOF"))
            {
                string[] all = File.ReadAllText(path, Enc).Replace("\r\n", "\n").Split('\n');
                int s, e;
                Range(all, out s, out e);
                var res = new List<string>(all);
                res.RemoveRange(s, e - s);
                res.InsertRange(s, lines);
                lines = res;
            }
            File.WriteAllText(path, string.Join("\r\n", lines.ToArray()), Enc);
            Modified = false;
        }

        void Colour()
        {
            if (m_Keys.Count == 0) return;
            string t = Text;
            int sel = base.SelectionStart;
            foreach (var k in m_Keys)
                for (int i = t.IndexOf(k.Item1, StringComparison.OrdinalIgnoreCase); i >= 0; i = t.IndexOf(k.Item1, i + 1, StringComparison.OrdinalIgnoreCase))
                {
                    int len = k.Item1.Length;
                    if (k.Item2) while (i + len < t.Length && (char.IsDigit(t[i + len]) || t[i + len] == '.')) len++;
                    Select(i, len);
                    SelectionColor = k.Item3;
                }
            Select(sel, 0);
        }
    }
}
