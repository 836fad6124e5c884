// Stand-in for the controller SDK's OCBrowser control (Calleno.OpenCNC.Forms): renders a page XML as WinForms controls.
//
// Page format (plain XML; element and property names are not case-sensitive):
//   <Screen Name="PageName" Width="800" Height="480">  root of any name; size defaults to the components' extent
//     <Label Name="Lab_A" Left="10" Top="10" Width="100" Height="20" Caption="STR::Res::Key"/>
//     <Input Name="Inp_B" ... Value="0" EmptyVal="" InputRange="0~100" InputStorage="P12" Hint="STR::.." (or HintLabel)/>
//     <Button Name="Btn_C" ... Caption="OK" Action="ACTION_STRING"/>
//     <List Name="Lst_D" ...><ListItems><Item><ItemCaption>a</ItemCaption><ItemValue>0</ItemValue></Item></ListItems></List>
//     <Display Name="Dsp_E" ... DisplaySource="K12" DisplayFormat="0.000"/>   shows a kernel value while RefreshEnabled
//       (DisplayFormat "Coordinate": K101.. axis positions scaled by the axis' decimals State[260+axis])
//     <Panel/>, <Picture Picture="file.bmp"/>, <Marquee/> (rotates its items), <InputLine/> (the MMI input line),
//     <Meter Max="100" MeterValue="0"/> (or DisplaySource) as a bar
//     <Grid Name="G" Left= Top= Repeat="10" RowHeight="24" First="1"> child components, Top relative to the row </Grid>
//       (ComponentProperty["G.Repeat"] etc. answer the grid's own attributes)
//   </Screen>
// Root attributes MachineType / ModelInfo / SerialNo, when given and not the controller's, raise OnPageSecurityErr_*.
// Every property may be an attribute or a child element (<Name>Lab_A</Name>), so the page text that OB_Extension
// builds loads as is. A grid child "Inp" is named "G.Inp[i]" for i = First..First+Repeat-1, with Count="n" it is
// "G.Inp[i][1]".."G.Inp[i][n]" side by side (Left + (k-1)*Width); Count="n" on a plain component makes
// "Name[0]".."Name[n-1]" stacked by Height. FontSize n gives an em size of 3n/4 pixels: the pages lay out a row
// of n + n/8 pixels for it, and a label draws a line that does not fit whole clipped, as the device does.
// Colours are "r,g,b"; captions "STR::key" go through ResMap. Storage "P<n>" = Cnc.Param, "R<n>" = PLC R
// register, "L<n>" = Cnc.RegistryVar, "K<n>" = Cnc.State (read only); an input's value, committed or set through
// ComponentProperty, is written to its InputStorage. A value typed, or put into the input by its OnRequestEdit handler,
// outside the input's InputRange is refused with OnErrorMessage. ComponentValue of a component without a value (label,
// display, button...) is a Vacant; reading the value of a display reads its DisplaySource.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.OpenCNC.Forms
{
    public class OCBrowser : Panel
    {
        public delegate void DoActionEventHandler(object sender, ActionEventArgs e);
        public delegate void BrowserEventHandler(object sender, BrowserEventArgs e);
        public delegate void RequestEditEventHandler(object sender, RequestEditEventArgs e);
        public delegate void EditorCloseEventHandler(object sender, EditorCloseEventArgs e);
        public delegate void HintChangedEventHandler(object sender, HintChangedEventArgs e);
        public delegate void ErrorMessageEventHandler(object sender, ErrorMessageEventArgs e);
        public delegate void PageLoadEventHandler(object sender, PageLoadEventArgs e);

        public class BrowserEventArgs : EventArgs
        {
            public string ComponentName, PageName;
            public bool bHandled;
            public BrowserEventArgs(string componentName, string pageName) { ComponentName = componentName; PageName = pageName; }
        }
        public class RequestEditEventArgs : BrowserEventArgs { public RequestEditEventArgs(string c, string p) : base(c, p) { } }
        public class EditorCloseEventArgs : BrowserEventArgs { public EditorCloseEventArgs(string c, string p) : base(c, p) { } }
        public class HintChangedEventArgs : BrowserEventArgs { public HintChangedEventArgs(string c, string p) : base(c, p) { } }
        public class PageLoadEventArgs : BrowserEventArgs { public PageLoadEventArgs(string c, string p) : base(c, p) { } }
        public class ErrorMessageEventArgs : BrowserEventArgs
        {
            public string ErrorMessageID;
            public ErrorMessageEventArgs(string c, string p, string msg) : base(c, p) { ErrorMessageID = msg; }
        }

        /// <summary>When an input asks for editing: on Enter only, or also on the first digit, letter or '*' typed.</summary>
        public enum RequestEditMode { Enter, NumOrLetterOrStar }
        public RequestEditMode EditMode = RequestEditMode.Enter;

        public event DoActionEventHandler DoAction;
        public event BrowserEventHandler OnFocusChanged, OnValueChanged;
        public event RequestEditEventHandler OnRequestEdit;
        public event EditorCloseEventHandler OnEditorClose;
        public event HintChangedEventHandler OnHintChanged;
        public event ErrorMessageEventHandler OnErrorMessage;
        public event PageLoadEventHandler OnPageLoad;
        public event EventHandler OnPageSecurityErr_MachineType, OnPageSecurityErr_MakerID, OnPageSecurityErr_ModelInfo, OnPageSecurityErr_SerialNo;

        /// <summary>Window notification ids passed to OnWindowEvent (the name of the component as a UTF-16 string).</summary>
        protected const uint OCBRNM_VALUECHANGED = 0xfffff7c7, OCBRNM_DOACTION = 0xfffff7c2;

        // Mono's Label draws no line that does not fit whole (its StringFormat's LineLimit); the device's draws it
        // clipped, as the coordinate rows of FontSize 12 (13 pixels, with a border) need: the flag is taken off.
        static readonly FieldInfo LabelFormat = typeof(Label).GetField("string_format", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly string[] Types = { "label", "display", "input", "button", "list", "panel", "picture", "marquee", "inputline", "grid", "meter" };
        /// <summary>The input line of the page that has one (the MMI's background page).</summary>
        static BrowserComponent s_InputLine;

        public class BrowserComponent
        {
            internal OCBrowser Owner;
            internal string Name, Type;
            internal Dictionary<string, string> P = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            internal object Val = "";
            internal Control Ctl;
            internal List<string[]> Items = new List<string[]>();
            internal int Marq;
            internal bool Editing;

            public void ClearItems() { Items.Clear(); Owner.Show(this); }
            public void AddItem(int index, string prop, string text)
            {
                while (Items.Count <= index) Items.Add(new string[] { "", "" });
                Items[index][0] = text;
                Owner.Show(this);
            }
            internal string Get(string k) { string v; return P.TryGetValue(k, out v) ? v : ""; }
            internal bool Focusable { get { return (Type == "input" || Type == "list" || Type == "button") && Shown && Ctl.Enabled; } }
            internal bool Shown { get { return !P.ContainsKey("Visible") || Bool(P["Visible"]); } }
        }

        readonly Dictionary<string, BrowserComponent> m_Comps = new Dictionary<string, BrowserComponent>(StringComparer.OrdinalIgnoreCase);
        readonly List<BrowserComponent> m_Order = new List<BrowserComponent>();
        readonly Dictionary<string, Dictionary<string, string>> m_Grids = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        // The page text loaded by LoadXML under a file name: LoadPage of that file shows that page again.
        readonly Dictionary<string, string> m_Built = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        BrowserComponent m_Focus, m_Fake, m_Requested;
        readonly Timer m_Timer = new Timer { Interval = 250 };
        string m_PageName = "", m_Dir = "";
        int m_PageW, m_PageH;
        bool m_Loading;
        protected XmlElement m_Root;
        public double HStretch = 1.0, VStretch = 1.0;

        public OCBrowser()
        {
            m_Timer.Tick += delegate { RefreshData(); };
            BackColor = SystemColors.Control;
            SetStyle(ControlStyles.Selectable, true);
        }

        /// <summary>The browser passes the keyboard focus on to its focused (or first) component.</summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            var c = m_Focus ?? m_Order.Find(x => x.Focusable);
            if (c != null) c.Ctl.Focus();
        }

        /// <summary>Mono leaves the window of a control made before its parent had one under its hidden foster
        /// window, where it never shows (on the controller the parent takes it in), e.g. the editor's cycle menu,
        /// whose window the editor's OnResize makes before the menu is added. The page's window is made in its
        /// screen's: the page puts the screen's hidden children that already have a window back into the screen,
        /// once its own window is shown: a Remove or Add restacks the screen's shown windows in their order, and
        /// before that it would stack the window after the page's right under the page's new one, on top (the
        /// editor's black program page over its program when the teach page came).</summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Control p = Parent;
            if (p == null || !p.IsHandleCreated) return;
            BeginInvoke((MethodInvoker)delegate
            {
                var all = new Control[p.Controls.Count];
                p.Controls.CopyTo(all, 0);
                foreach (Control c in all)
                    if (c != this && !c.Visible && c.IsHandleCreated)
                    {
                        int i = p.Controls.GetChildIndex(c);
                        p.Controls.Remove(c);
                        p.Controls.Add(c);
                        p.Controls.SetChildIndex(c, i);
                    }
            });
        }

        public string PageName { get { return m_PageName; } }
        public int PageWidth { get { return m_PageW; } }
        public int PageHeight { get { return m_PageH; } }
        public bool RefreshEnabled { get { return m_Timer.Enabled; } set { m_Timer.Enabled = value; if (value) RefreshData(); } }
        BrowserComponent this[string name] { get { BrowserComponent c; return m_Comps.TryGetValue(name, out c) ? c : null; } }
        public OCIndexer<string, BrowserComponent> Component { get { return new OCIndexer<string, BrowserComponent>(n => this[n], null); } }
        public OCIndexer<string, string> ComponentProperty { get { return new OCIndexer<string, string>(GetProperty, SetProperty); } }
        public OCIndexer<string, object> ComponentValue
        {
            get { return new OCIndexer<string, object>(n => { var c = this[n]; if (c != null && c.Type != "input") RefreshComp(c); return c == null ? null : "".Equals(c.Val) && c.Type != "input" && c.Type != "list" && c.Type != "inputline" ? new Vacant() : c.Val; }, (n, v) => SetProperty(n + ".Value", Convert.ToString(v, CultureInfo.InvariantCulture))); }
        }
        /// <summary>Hint of the focused component: its HintLabel, else its Hint.</summary>
        public string HintLine { get { return m_Focus == null ? "" : Res(m_Focus.Get("HintLabel").Length > 0 ? m_Focus.Get("HintLabel") : m_Focus.Get("Hint")); } }

        internal static string Res(string s) { return s.StartsWith("STR::") ? ResMap.Lookup(s.Substring(5)) : s; }
        static int Int(string s, int def) { double d; return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : def; }
        static bool Bool(string s) { return !(s.Equals("false", StringComparison.OrdinalIgnoreCase) || s == "0"); }
        /// <summary>A value is kept as int or double when its text is exactly that number's text ("0012" stays text).</summary>
        static object Typed(string s)
        {
            int i; double d;
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) && i.ToString(CultureInfo.InvariantCulture) == s) return i;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d.ToString("R", CultureInfo.InvariantCulture) == s) return d;
            return s;
        }

        #region Loading
        public virtual void LoadPage(string fileName, bool show)
        {
            if (!File.Exists(fileName)) { Error("", ResMap.Lookup("OCBrowser::PageNotFound") + " " + fileName); return; }
            m_Dir = Path.GetDirectoryName(fileName);
            string xml;
            Load(m_Built.TryGetValue(fileName, out xml) ? xml : File.ReadAllText(fileName), Path.GetFileNameWithoutExtension(fileName));
            Visible = show || Visible;
        }
        public void LoadXML(string xml) { Load(xml, ""); }
        public void LoadXML(string fileName, string xml) { m_Built[fileName] = xml; m_Dir = Path.GetDirectoryName(fileName); Load(xml, Path.GetFileNameWithoutExtension(fileName)); }

        void Load(string xml, string defName)
        {
            var doc = new XmlDocument();
            try { doc.LoadXml(xml); } catch (XmlException ex) { Error("", ex.Message); return; }
            XmlElement root = m_Root = doc.DocumentElement;
            m_Loading = true;
            bool focused = ContainsFocus;
            SuspendLayout();
            foreach (var c in m_Order) { if (c == s_InputLine) s_InputLine = null; c.Ctl.Dispose(); }
            m_Comps.Clear(); m_Order.Clear(); m_Grids.Clear(); m_Focus = m_Fake = null;
            m_PageName = root.GetAttribute("Name").Length > 0 ? root.GetAttribute("Name") : defName;
            m_PageW = Int(root.GetAttribute("Width"), 0); m_PageH = Int(root.GetAttribute("Height"), 0);
            foreach (XmlNode n in root.ChildNodes)
            {
                if (!(n is XmlElement) || Array.IndexOf(Types, n.Name.ToLowerInvariant()) < 0) continue;
                if (n.Name.Equals("grid", StringComparison.OrdinalIgnoreCase)) LoadGrid((XmlElement)n);
                else
                {
                    var p = Props((XmlElement)n);
                    int count = Int(p.ContainsKey("Count") ? p["Count"] : "", 0);
                    if (count == 0) Add(n.Name, p, "", 0);
                    for (int i = 0; i < count; i++) Add(n.Name, p, "[" + i + "]", i * Int(p.ContainsKey("Height") ? p["Height"] : "", 20));
                }
            }
            foreach (var c in m_Order)
            {
                if (root.GetAttribute("Width").Length == 0) m_PageW = Math.Max(m_PageW, Int(c.Get("Left"), 0) + Int(c.Get("Width"), 100));
                if (root.GetAttribute("Height").Length == 0) m_PageH = Math.Max(m_PageH, Int(c.Get("Top"), 0) + Int(c.Get("Height"), 20));
            }
            ResumeLayout();
            m_Loading = false;
            // A browser that holds the focus passes it on to the new page's first component, as when it gets it.
            BrowserComponent first = m_Order.Find(x => x.Focusable);
            if (focused && first != null) first.Ctl.Focus();
            Secure(root, "MachineType", Cnc.OptionProtect.Machine, OnPageSecurityErr_MachineType);
            Secure(root, "ModelInfo", Cnc.OptionProtect.Model, OnPageSecurityErr_ModelInfo);
            Secure(root, "SerialNo", Cnc.OptionProtect.SerialNo, OnPageSecurityErr_SerialNo);
            RefreshData();
            if (OnPageLoad != null) OnPageLoad(this, new PageLoadEventArgs("", m_PageName));
        }

        void Secure(XmlElement root, string attr, string actual, EventHandler err)
        {
            string v = root.GetAttribute(attr);
            if (v.Length > 0 && !v.Equals(actual, StringComparison.OrdinalIgnoreCase) && err != null) err(this, EventArgs.Empty);
        }

        void LoadGrid(XmlElement g)
        {
            var gp = Props(g);
            string gname = Val(gp, "Name");
            m_Grids[gname] = gp;
            int rows = Int(Val(gp, "Repeat"), 1), rh = Int(Val(gp, "RowHeight"), 24), first = Int(Val(gp, "First"), 1);
            for (int r = 0; r < rows; r++)
                foreach (XmlNode n in g.ChildNodes)
                {
                    if (!(n is XmlElement) || Array.IndexOf(Types, n.Name.ToLowerInvariant()) < 0) continue;
                    var cp = Props((XmlElement)n);
                    int count = Int(Val(cp, "Count"), 0), w = Int(Val(cp, "Width"), 100);
                    for (int k = count == 0 ? 0 : 1; k <= count; k++)
                    {
                        var p = new Dictionary<string, string>(cp, StringComparer.OrdinalIgnoreCase);
                        p["Left"] = (Int(Val(gp, "Left"), 0) + Int(Val(cp, "Left"), 0) + Math.Max(0, k - 1) * w).ToString();
                        p["Top"] = (Int(Val(gp, "Top"), 0) + r * rh + Int(Val(cp, "Top"), 0)).ToString();
                        p["Name"] = gname + "." + Val(cp, "Name") + "[" + (first + r) + "]" + (count == 0 ? "" : "[" + k + "]");
                        Add(n.Name, p, "", 0);
                    }
                }
        }
        static string Val(Dictionary<string, string> p, string k) { string v; return p.TryGetValue(k, out v) ? v : ""; }

        static Dictionary<string, string> Props(XmlElement e)
        {
            var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (XmlAttribute a in e.Attributes) p[a.Name] = a.Value;
            foreach (XmlNode n in e.ChildNodes)
                if (n is XmlElement && Array.IndexOf(Types, n.Name.ToLowerInvariant()) < 0)
                    p[n.Name] = n.Name.Equals("ListItems", StringComparison.OrdinalIgnoreCase) ? n.OuterXml : n.InnerText;
            return p;
        }

        void Add(string type, Dictionary<string, string> p, string suffix, int dy)
        {
            var c = new BrowserComponent { Owner = this, Type = type.ToLowerInvariant() };
            foreach (var kv in p) c.P[kv.Key] = kv.Value;
            c.Name = c.Get("Name") + suffix;
            c.P["Top"] = (Int(c.Get("Top"), 0) + dy).ToString();
            switch (c.Type)
            {
                case "input": case "inputline":
                    var tb = new TextBox { BorderStyle = BorderStyle.FixedSingle };
                    tb.KeyDown += (s, e) => OnCompKey(c, e);
                    tb.KeyPress += (s, e) => e.Handled = c.Type == "input" && ToInputLine(e.KeyChar);
                    c.Ctl = tb; break;
                case "button":
                    var b = new Button();
                    b.Click += delegate { Focus(c, true); FireAction(c); };
                    c.Ctl = b; break;
                case "list":
                    var cb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                    cb.SelectedIndexChanged += delegate { if (!m_Loading && cb.SelectedIndex >= 0) Commit(c, c.Items[cb.SelectedIndex][1]); };
                    c.Ctl = cb; break;
                case "panel": c.Ctl = new Panel(); break;
                case "meter": c.Ctl = new ProgressBar { Maximum = Int(c.Get("Max"), 100) }; break;
                case "picture": c.Ctl = new PictureBox { SizeMode = PictureBoxSizeMode.StretchImage }; break;
                default:
                    c.Ctl = new Label();
                    ((StringFormat)LabelFormat.GetValue(c.Ctl)).FormatFlags &= ~StringFormatFlags.LineLimit;
                    break;
            }
            c.Ctl.Enter += delegate { Focus(c, false); };
            c.Ctl.KeyDown += (s, e) => { if (!e.Handled) OnKeyDown(e); };
            m_Comps[c.Name] = c; m_Order.Add(c);
            Controls.Add(c.Ctl); c.Ctl.BringToFront();
            if (c.Type == "inputline") s_InputLine = c;
            foreach (string k in new[] { "ListItems", "Left", "ForeColor", "BackColor", "FontSize", "BorderStyle", "Picture", "Visible", "Enabled", "Alignment" })
                if (c.P.ContainsKey(k)) Apply(c, k, c.P[k]);
            if (!c.P.ContainsKey("Left")) Apply(c, "Left", "0");
            c.Val = Typed(c.Get("Value"));
            Show(c);
        }
        #endregion

        #region Properties
        string GetProperty(string key)
        {
            int dot = key.LastIndexOf('.');
            BrowserComponent c = dot < 0 ? null : this[key.Substring(0, dot)];
            Dictionary<string, string> grid;
            if (c == null) return dot > 0 && m_Grids.TryGetValue(key.Substring(0, dot), out grid) ? Val(grid, key.Substring(dot + 1)) : "";
            string prop = key.Substring(dot + 1);
            if (prop.Equals("Value", StringComparison.OrdinalIgnoreCase) && c.Type != "input") RefreshComp(c);
            if (prop.Equals("Value", StringComparison.OrdinalIgnoreCase))
                return c.Type == "inputline" ? c.Ctl.Text : Convert.ToString(c.Val, CultureInfo.InvariantCulture);
            if (prop.Equals("Visible", StringComparison.OrdinalIgnoreCase)) return c.Shown.ToString();
            if (prop.Equals("Enabled", StringComparison.OrdinalIgnoreCase)) return c.Ctl.Enabled.ToString();
            return c.Get(prop);
        }

        void SetProperty(string key, string value)
        {
            int dot = key.LastIndexOf('.');
            BrowserComponent c = dot < 0 ? null : this[key.Substring(0, dot)];
            if (c == null || value == null) return;
            string prop = key.Substring(dot + 1);
            if (prop.Equals("Value", StringComparison.OrdinalIgnoreCase))
            {
                if (c == m_Requested && !InRange(c, value)) return;
                c.Val = Typed(value);
                if (c.Type == "inputline") c.Ctl.Text = value;
                if (c.Type == "input" && c.Get("InputStorage").Length > 0) try { WriteStorage(c.Get("InputStorage"), value); } catch (Exception) { }
                Show(c);
                return;
            }
            c.P[prop] = value;
            Apply(c, prop, value);
            if (prop.Equals("Caption", StringComparison.OrdinalIgnoreCase) || prop.Equals("MeterValue", StringComparison.OrdinalIgnoreCase)) Show(c);
            if (prop.Equals("InputStorage", StringComparison.OrdinalIgnoreCase) || prop.Equals("DisplaySource", StringComparison.OrdinalIgnoreCase)) RefreshComp(c);
        }

        void Apply(BrowserComponent c, string prop, string v)
        {
            Control t = c.Ctl;
            switch (prop.ToLowerInvariant())
            {
                case "left": case "top": case "width": case "height":
                    t.SetBounds((int)(Int(c.Get("Left"), 0) * HStretch), (int)(Int(c.Get("Top"), 0) * VStretch),
                        (int)(Int(c.Get("Width"), 100) * HStretch), (int)(Int(c.Get("Height"), 20) * VStretch)); break;
                case "visible": t.Visible = Bool(v); if (!Bool(v) && c == m_Focus) m_Focus = null; break;
                case "enabled": t.Enabled = Bool(v); break;
                case "forecolor": try { t.ForeColor = ComponentApi.StringColorToRGB(v); } catch (Exception) { } break;
                case "backcolor": try { t.BackColor = ComponentApi.StringColorToRGB(v); } catch (Exception) { } break;
                case "fontsize": float f; if (float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out f) && f > 0) t.Font = new Font(Font.FontFamily, f * 0.75f * (float)VStretch, GraphicsUnit.Pixel); break;
                case "borderstyle":
                    if (t is Label) ((Label)t).BorderStyle = Int(v, 0) > 0 ? BorderStyle.FixedSingle : BorderStyle.None;
                    if (t is Panel) ((Panel)t).BorderStyle = Int(v, 0) > 0 ? BorderStyle.FixedSingle : BorderStyle.None; break;
                case "alignment": if (t is Label) ((Label)t).TextAlign = Int(v, 0) == 1 ? ContentAlignment.MiddleCenter : Int(v, 0) == 2 ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft; break;
                case "picture":
                    string f2 = Path.IsPathRooted(v) ? v : Path.Combine(m_Dir, v);
                    if (File.Exists(f2)) try { ((PictureBox)t).Image = Image.FromFile(f2); } catch (Exception) { } break;
                case "listitems":
                    c.Items.Clear();
                    try
                    {
                        var d = new XmlDocument(); d.LoadXml(v);
                        foreach (XmlNode it in d.DocumentElement.SelectNodes("Item"))
                            c.Items.Add(new[] { Res(it["ItemCaption"] == null ? "" : it["ItemCaption"].InnerText), it["ItemValue"] == null ? c.Items.Count.ToString() : it["ItemValue"].InnerText });
                    }
                    catch (XmlException) { }
                    if (t is ComboBox)
                    {
                        var cb = (ComboBox)t; bool l = m_Loading; m_Loading = true;
                        cb.Items.Clear(); foreach (var it in c.Items) cb.Items.Add(it[0]);
                        m_Loading = l; Show(c);
                    }
                    break;
            }
        }

        /// <summary>Puts the component's caption or value into its control.</summary>
        internal void Show(BrowserComponent c)
        {
            string val = Convert.ToString(c.Val, CultureInfo.InvariantCulture);
            switch (c.Type)
            {
                case "input": c.Ctl.Text = val; ((TextBox)c.Ctl).Modified = false; break;
                case "inputline": break;
                case "list":
                    var cb = (ComboBox)c.Ctl; bool l = m_Loading; m_Loading = true;
                    cb.SelectedIndex = c.Items.FindIndex(i => i[1] == val);
                    m_Loading = l; break;
                case "marquee":
                    c.Ctl.Text = c.Items.Count > 0 ? c.Items[c.Marq % c.Items.Count][0] : Res(c.Get("Caption")); break;
                case "meter": var pb = (ProgressBar)c.Ctl; pb.Value = Math.Max(0, Math.Min(pb.Maximum, Int(c.Get("MeterValue").Length > 0 ? c.Get("MeterValue") : val, 0))); break;
                case "display": c.Ctl.Text = c.Get("DisplaySource").Length > 0 ? val : Res(c.Get("Caption")); break;
                default: c.Ctl.Text = c.Get("Caption").Length > 0 ? Res(c.Get("Caption")) : val; break;
            }
        }
        #endregion

        #region Kernel storage
        static string ReadStorage(string s)
        {
            int n; if (s.Length < 2 || !int.TryParse(s.Substring(1), out n)) return null;
            switch (char.ToUpperInvariant(s[0]))
            {
                case 'P': return Cnc.Param[n].ToString();
                case 'R': return Cnc.PLC.RRegister[n].ToString();
                case 'L': return Cnc.RegistryVar[n].ToString();
                case 'K': return Cnc.State[n].ToString();
            }
            return null;
        }
        static void WriteStorage(string s, string v)
        {
            int n, i; if (s.Length < 2 || !int.TryParse(s.Substring(1), out n) || !int.TryParse(v, out i)) return;
            switch (char.ToUpperInvariant(s[0]))
            {
                case 'P': Cnc.Param[n] = i; break;
                case 'R': Cnc.PLC.RRegister[n] = i; break;
                case 'L': Cnc.RegistryVar[n] = i; break;
            }
        }
        void RefreshComp(BrowserComponent c)
        {
            string src = c.Get(c.Type == "input" ? "InputStorage" : "DisplaySource");
            if (src.Length == 0 || (c.Type == "input" && c.Ctl.Focused && ((TextBox)c.Ctl).Modified)) return;
            string v;
            try { v = ReadStorage(src); } catch (Exception) { return; }
            if (v == null) return;
            int n;
            if (c.Get("DisplayFormat") == "Coordinate" && int.TryParse(src.Substring(1), out n) && n > 100)
            {
                int dec = Cnc.State[260 + (n - 101) % 40 + 1];
                v = (double.Parse(v, CultureInfo.InvariantCulture) / Math.Pow(10, dec)).ToString("F" + dec, CultureInfo.InvariantCulture);
            }
            else if (c.Type == "display" && c.Get("DisplayFormat").Length > 0)
            {
                double d = double.Parse(v, CultureInfo.InvariantCulture);
                string f = c.Get("DisplayFormat");
                int dec = f.IndexOf('.');
                // "Long:<n>F": a long shown with n decimals.
                if (f.StartsWith("Long:") && f.EndsWith("F")) { dec = Int(f.Substring(5, f.Length - 6), 0); f = "F" + dec; d /= Math.Pow(10, dec); }
                else if (dec >= 0) d /= Math.Pow(10, f.Length - dec - 1);
                v = d.ToString(f, CultureInfo.InvariantCulture);
            }
            if (v != Convert.ToString(c.Val, CultureInfo.InvariantCulture)) { c.Val = Typed(v); Show(c); }
        }
        void RefreshData()
        {
            foreach (var c in m_Order)
            {
                if (c.Type == "marquee" && c.Items.Count > 1 && m_Timer.Enabled && Environment.TickCount / 2000 != c.Marq) { c.Marq = Environment.TickCount / 2000; Show(c); }
                RefreshComp(c);
            }
        }
        #endregion

        #region Focus, keys and editing
        void Focus(BrowserComponent c, bool setFocus)
        {
            if (c == null || !c.Focusable) return;
            if (setFocus && !c.Ctl.Focused) c.Ctl.Focus();
            if (c == m_Focus) return;
            if (m_Focus != null) Highlight(m_Focus, false);
            m_Focus = c;
            Highlight(c, true);
            if (OnFocusChanged != null) OnFocusChanged(this, new BrowserEventArgs(c.Name, m_PageName));
            if (OnHintChanged != null) OnHintChanged(this, new HintChangedEventArgs(c.Name, m_PageName));
        }
        void Highlight(BrowserComponent c, bool on)
        {
            if (c.Type != "input") return;
            c.Ctl.BackColor = on ? SystemColors.Highlight : (c.P.ContainsKey("BackColor") ? SafeColor(c.Get("BackColor")) : SystemColors.Window);
            c.Ctl.ForeColor = on ? SystemColors.HighlightText : (c.P.ContainsKey("ForeColor") ? SafeColor(c.Get("ForeColor")) : SystemColors.WindowText);
        }
        static Color SafeColor(string s) { try { return ComponentApi.StringColorToRGB(s); } catch (Exception) { return SystemColors.Window; } }

        public void SetFocusFirst() { Focus(m_Order.Find(x => x.Focusable), true); }
        public void SetFocusTo(string name) { Focus(this[name], true); }
        /// <summary>Marks a component as the focused one without taking the keyboard focus (show: 1 on, 0 off).</summary>
        public void SetFakeFocus(string name, int show)
        {
            if (m_Fake != null) Highlight(m_Fake, false);
            m_Fake = show != 0 ? this[name] : null;
            if (m_Fake != null) Highlight(m_Fake, true);
        }

        void MoveFocus(int step)
        {
            var list = m_Order.FindAll(x => x.Focusable);
            if (list.Count == 0) return;
            int i = m_Focus == null ? (step > 0 ? -1 : 0) : list.IndexOf(m_Focus);
            Focus(list[(i + step + list.Count) % list.Count], true);
        }

        void OnCompKey(BrowserComponent c, KeyEventArgs e)
        {
            if (c.Type == "inputline") return;
            if (e.KeyCode == Keys.Enter) { RequestEdit(c); e.Handled = e.SuppressKeyPress = true; }
            else if (EditMode == RequestEditMode.NumOrLetterOrStar && !c.Editing && (char.IsLetterOrDigit((char)e.KeyValue) || e.KeyCode == Keys.Multiply))
            {
                var args = Request(c);
                if (args.bHandled) e.Handled = e.SuppressKeyPress = true; else c.Editing = true;
            }
            else if (e.KeyCode == Keys.Escape) { Show(c); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Down: case Keys.Tab: MoveFocus(1); e.Handled = true; break;
                case Keys.Up: MoveFocus(-1); e.Handled = true; break;
                case Keys.Enter: if (m_Focus != null && m_Focus.Type == "button") { FireAction(m_Focus); e.Handled = true; } break;
            }
            base.OnKeyDown(e);
        }

        void RequestEdit(BrowserComponent c)
        {
            Focus(c, false);
            var args = Request(c);
            if (args.bHandled) { Show(c); Close(c); }
            else ProcessKeyInFinish();
        }

        /// <summary>Puts the text of the input line (or, on a page without one, the text typed into the field)
        /// into the focused input, checking its InputRange.</summary>
        public void ProcessKeyInFinish()
        {
            BrowserComponent c = m_Focus ?? m_Fake;
            if (c == null || c.Type != "input") return;
            string text = c.Ctl.Text.Trim();
            if (HasInputLine)
            {
                text = s_InputLine.Ctl.Text.Trim();
                s_InputLine.Ctl.Text = "";
                if (text.Length == 0) { Close(c); return; }
            }
            if (InRange(c, text)) Commit(c, text);
            Close(c);
        }

        /// <summary>Raises OnRequestEdit; a value that the handler puts into the input meanwhile is checked as a typed one.</summary>
        RequestEditEventArgs Request(BrowserComponent c)
        {
            var args = new RequestEditEventArgs(c.Name, m_PageName);
            m_Requested = c;
            try { if (OnRequestEdit != null) OnRequestEdit(this, args); }
            finally { m_Requested = null; }
            return args;
        }

        /// <summary>Whether the text is within the input's InputRange (a range of other than two numbers takes any text);
        /// if not, the input shows its value again and OnErrorMessage tells.</summary>
        bool InRange(BrowserComponent c, string text)
        {
            string range = c.Get("InputRange");
            int t = range.IndexOf('~');
            double lo, hi, v;
            if (t > 0 && double.TryParse(range.Substring(0, t), NumberStyles.Float, CultureInfo.InvariantCulture, out lo)
                && double.TryParse(range.Substring(t + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out hi)
                && (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out v) || v < lo || v > hi))
            {
                Show(c);
                Error(c.Name, ResMap.Lookup("OCBrowser::OutOfRange") + " " + range);
                return false;
            }
            return true;
        }

        bool HasInputLine { get { return s_InputLine != null && s_InputLine.Owner != this && !s_InputLine.Ctl.IsDisposed; } }
        /// <summary>Keys typed into an input go to the MMI input line when another page has one.</summary>
        bool ToInputLine(char ch)
        {
            if (!HasInputLine || (char.IsControl(ch) && ch != '\b')) return false;
            string t = s_InputLine.Ctl.Text;
            s_InputLine.Ctl.Text = ch == '\b' ? (t.Length > 0 ? t.Substring(0, t.Length - 1) : t) : t + ch;
            return true;
        }

        void Commit(BrowserComponent c, string text)
        {
            c.Val = Typed(text);
            Show(c);
            if (c.Get("InputStorage").Length > 0) try { WriteStorage(c.Get("InputStorage"), text); } catch (Exception) { }
            if (OnValueChanged != null) OnValueChanged(this, new BrowserEventArgs(c.Name, m_PageName));
            Notify(OCBRNM_VALUECHANGED, c.Name);
        }
        void Close(BrowserComponent c) { c.Editing = false; if (OnEditorClose != null) OnEditorClose(this, new EditorCloseEventArgs(c.Name, m_PageName)); }

        void FireAction(BrowserComponent c)
        {
            string act = c.Get("Action");
            if (act.Length > 0 && DoAction != null) DoAction(this, new ActionEventArgs(act));
            Notify(OCBRNM_DOACTION, c.Name);
        }

        void Notify(uint id, string name)
        {
            IntPtr p = Marshal.StringToHGlobalUni(name);
            try { OnWindowEvent(id, p); } finally { Marshal.FreeHGlobal(p); }
        }
        /// <summary>Called for every component notification; derived browsers add their own handling.</summary>
        protected virtual void OnWindowEvent(uint Id, IntPtr Param) { }

        void Error(string comp, string msg)
        {
            var e = new ErrorMessageEventArgs(comp, m_PageName, msg);
            if (OnErrorMessage != null) OnErrorMessage(this, e);
        }

        #endregion
    }
}
