// Stand-in for the controller SDK's OCFenuBar control (Calleno.OpenCNC.Forms): the soft-key bar.
//
// Fenu format (plain XML; the first menu is the root):
//   <Fenu>
//     <Menu Name="main">
//       <Button Name="Run" Pos="1" Caption="STR::Res::Key" Action="ACTION_A;ACTION_B" Link="RunMenu"
//               Enabled="True" Visible="True" Picture="" />
//     </Menu>
//   </Fenu>
// Pos is the slot 1..NumOfButton (8 or 5; F1..F8 press slots 1..8); without Pos a button takes the next free slot.
// A click fires DoAction with the Action string (after following Link); LinkTo("..") goes back one menu.
// addExtendFenu attaches the menus of another file (its buttons take their slots); with isModify, buttons of the
// same name are changed by the attributes given.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.OpenCNC.Forms
{
    /// <summary>
    /// Holds each soft-key menu as eight slots keyed by name without regard to case, and keeps a
    /// stack of menu names whose top is the active menu. Setting FenuXML clears both and loads
    /// through addExtendFenu, where the first menu read becomes the root. Each button goes to its
    /// Pos slot or to the next free slot after the last one placed, and out-of-range entries are
    /// dropped. ShowMenu redraws the first NumOfButton keys from the active menu whenever a button
    /// property, the menu, the size or the key count changes, and leaves a back key as wide as the
    /// bar is high unless NoLR is set. A press by click or F-key first follows the button's Link,
    /// either pushing that menu or cutting the stack back to it, and then raises DoAction with the
    /// button's Action text. Looking up a bare name gathers every button of that name, starting
    /// with the active menu, so setting Enabled or Visible on the result reaches all of them.
    /// </summary>
    public class OCFenuBar : Panel
    {
        public delegate void DoActionEventHandler(object sender, ActionEventArgs e);
        public event DoActionEventHandler DoAction;

        public class FenuButton
        {
            internal OCFenuBar Bar;
            public string Name = "", Action = "", Link, Picture = "";
            string m_Caption = "";
            bool m_Enabled = true, m_Visible = true, m_HoldDown, m_LightOn;
            Color m_Back = Color.Empty, m_Fore = Color.Empty;
            public int UserLevel;
            public string Actions { get { return Action; } set { Action = value; } }
            public string Caption { get { return m_Caption; } set { m_Caption = value; Changed(); } }
            public bool Enabled { get { return m_Enabled; } set { m_Enabled = value; if (Twins != null) foreach (var t in Twins) t.m_Enabled = value; Changed(); } }
            public bool Visible { get { return m_Visible; } set { m_Visible = value; if (Twins != null) foreach (var t in Twins) t.m_Visible = value; Changed(); } }
            internal List<FenuButton> Twins;
            public bool HoldDown { get { return m_HoldDown; } set { m_HoldDown = value; Changed(); } }
            public bool LightOn { get { return m_LightOn; } set { m_LightOn = value; Changed(); } }
            public Color BackColor { get { return m_Back; } set { m_Back = value; Changed(); } }
            public Color ForeColor { get { return m_Fore; } set { m_Fore = value; Changed(); } }
            void Changed() { if (Bar != null) Bar.ShowMenu(); }
            internal FenuButton Copy() { var b = (FenuButton)MemberwiseClone(); b.Bar = null; b.Twins = null; return b; }
            internal void Read(XmlElement e)
            {
                foreach (XmlAttribute a in e.Attributes)
                    switch (a.Name.ToLowerInvariant())
                    {
                        case "name": Name = a.Value; break;
                        case "caption": m_Caption = a.Value; break;
                        case "action": case "actions": Action = a.Value; break;
                        case "link": Link = a.Value.Length > 0 ? a.Value : null; break;
                        case "picture": Picture = a.Value; break;
                        case "enabled": m_Enabled = bool.Parse(a.Value); break;
                        case "visible": m_Visible = bool.Parse(a.Value); break;
                    }
            }
        }

        readonly Dictionary<string, FenuButton[]> m_Menus = new Dictionary<string, FenuButton[]>(StringComparer.OrdinalIgnoreCase);
        readonly List<string> m_Stack = new List<string>();
        /// <summary>A soft key does not take the keyboard focus from the screen.</summary>
        class Key : System.Windows.Forms.Button { public Key() { SetStyle(ControlStyles.Selectable, false); } }
        readonly Key[] m_Keys = new Key[8];
        readonly Key m_Back = new Key { Text = "<" };
        int m_Num = 8;
        string m_Xml;
        public int Alignment, Level3D;
        public bool Button3D, NoFunc, BigLR, TextOverPic, KeyPreview;
        bool m_NoLR;

        public OCFenuBar()
        {
            for (int i = 0; i < 8; i++)
            {
                int k = i;
                m_Keys[i] = new Key();
                m_Keys[i].Click += delegate { Press(k); };
                Controls.Add(m_Keys[i]);
            }
            m_Back.Click += delegate { LinkTo(".."); };
            Controls.Add(m_Back);
        }

        public bool NoLR { get { return m_NoLR; } set { m_NoLR = value; ShowMenu(); } }
        public int NumOfButton { get { return m_Num; } set { m_Num = Math.Max(1, Math.Min(8, value)); ShowMenu(); } }
        public string ActiveFenu { get { return m_Stack.Count > 0 ? m_Stack[m_Stack.Count - 1] : ""; } }
        public string FenuXML
        {
            get { return m_Xml; }
            set { m_Xml = value; m_Menus.Clear(); m_Stack.Clear(); addExtendFenu(value, false); }
        }
        public OCIndexer<string, FenuButton> Button { get { return new OCIndexer<string, FenuButton>(Find, null); } }

        /// <summary>"menu.button" or a button name searched in the active menu first, then in all menus (Enabled and
        /// Visible set through a bare name reach every button of that name). A name that no menu has gives a button that
        /// belongs to no menu.</summary>
        FenuButton Find(string name)
        {
            int dot = name.IndexOf('.');
            FenuButton[] m;
            if (dot > 0 && m_Menus.TryGetValue(name.Substring(0, dot), out m))
            {
                FenuButton f = Array.Find(m, b => b != null && b.Name.Equals(name.Substring(dot + 1), StringComparison.OrdinalIgnoreCase)) ?? new FenuButton();
                f.Twins = null;
                return f;
            }
            var order = new List<FenuButton[]>();
            if (m_Menus.TryGetValue(ActiveFenu, out m)) order.Add(m);
            order.AddRange(m_Menus.Values);
            var all = new List<FenuButton>();
            foreach (var menu in order)
                foreach (var b in menu) if (b != null && b.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && !all.Contains(b)) all.Add(b);
            if (all.Count == 0) return new FenuButton();
            all[0].Twins = all.GetRange(1, all.Count - 1);
            return all[0];
        }

        public void addExtendFenu(string file, bool isModify)
        {
            if (!File.Exists(file)) return;
            var doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement menu in doc.DocumentElement.SelectNodes("Menu"))
            {
                string name = menu.GetAttribute("Name");
                FenuButton[] slots;
                if (!m_Menus.TryGetValue(name, out slots)) m_Menus[name] = slots = new FenuButton[8];
                if (m_Stack.Count == 0) m_Stack.Add(name);
                int next = 0;
                foreach (XmlElement e in menu.SelectNodes("Button"))
                {
                    FenuButton b = isModify ? Array.Find(slots, x => x != null && x.Name.Equals(e.GetAttribute("Name"), StringComparison.OrdinalIgnoreCase)) : null;
                    if (b == null)
                    {
                        int pos = e.HasAttribute("Pos") ? int.Parse(e.GetAttribute("Pos")) - 1 : Array.FindIndex(slots, next, x => x == null);
                        if (pos < 0 || pos >= 8) continue;
                        slots[pos] = b = new FenuButton { Bar = this };
                        next = pos + 1;
                    }
                    b.Read(e);
                }
            }
            ShowMenu();
        }

        /// <summary>Copies a button ("menu.button" or "button") into slot pos (1-based) of menu father.</summary>
        public void CopyBtn(string source, string father, int pos)
        {
            FenuButton[] slots;
            FenuButton b = Find(source);
            if (b.Bar == null || pos < 1 || pos > 8 || !m_Menus.TryGetValue(father, out slots)) return;
            slots[pos - 1] = b.Copy();
            slots[pos - 1].Bar = this;
            ShowMenu();
        }

        public void LinkTo(string menu)
        {
            if (menu == "..") { if (m_Stack.Count > 1) m_Stack.RemoveAt(m_Stack.Count - 1); }
            else if (m_Menus.ContainsKey(menu))
            {
                int i = m_Stack.FindIndex(x => x.Equals(menu, StringComparison.OrdinalIgnoreCase));
                if (i >= 0) m_Stack.RemoveRange(i + 1, m_Stack.Count - i - 1); else m_Stack.Add(menu);
            }
            ShowMenu();
        }

        /// <summary>F1..F8 press their soft key; Esc presses the active menu's button that links "..", else goes back.</summary>
        public void SendKeyDown(Keys key)
        {
            if (key == Keys.Escape)
            {
                for (int k = 0; k < m_Num; k++) if (Slot(k) != null && Slot(k).Link == "..") { Press(k); return; }
                LinkTo("..");
                return;
            }
            int i = key - Keys.F1;
            if (i >= 0 && i < m_Num && m_Keys[i].Enabled && m_Keys[i].Visible) { m_Keys[i].FlatStyle = FlatStyle.Flat; Press(i); }
        }
        public void SendKeyUp(Keys key)
        {
            int i = key - Keys.F1;
            if (i >= 0 && i < 8) m_Keys[i].FlatStyle = Button3D ? FlatStyle.Standard : FlatStyle.System;
        }

        void Press(int i)
        {
            FenuButton b = Slot(i);
            if (b == null || !b.Enabled || !b.Visible) return;
            if (b.Link != null) LinkTo(b.Link);
            if (b.Action.Length > 0 && DoAction != null) DoAction(this, new ActionEventArgs(b.Action));
        }

        FenuButton Slot(int i)
        {
            FenuButton[] m;
            return m_Menus.TryGetValue(ActiveFenu, out m) ? m[i] : null;
        }

        internal void ShowMenu()
        {
            int lr = m_NoLR ? 0 : Height, w = (Width - lr) / m_Num;
            m_Back.Visible = !m_NoLR;
            m_Back.SetBounds(0, 0, lr, Height);
            for (int i = 0; i < 8; i++)
            {
                FenuButton b = i < m_Num ? Slot(i) : null;
                Key k = m_Keys[i];
                k.SetBounds(lr + i * w, 0, w, Height);
                k.Visible = i < m_Num;
                k.Text = b == null || !b.Visible ? "" : OCBrowser.Res(b.Caption);
                k.Enabled = b != null && b.Visible && b.Enabled;
                k.BackColor = b != null && b.LightOn ? Color.Orange : b != null && b.BackColor != Color.Empty ? b.BackColor : BackColor;
                k.ForeColor = b != null && b.ForeColor != Color.Empty ? b.ForeColor : ForeColor;
                k.FlatStyle = b != null && b.HoldDown ? FlatStyle.Flat : Button3D ? FlatStyle.Standard : FlatStyle.System;
                k.TextAlign = Alignment == 1 ? ContentAlignment.MiddleLeft : Alignment == 2 ? ContentAlignment.MiddleRight : ContentAlignment.MiddleCenter;
            }
        }

        protected override void OnResize(EventArgs e) { base.OnResize(e); ShowMenu(); }
    }
}
