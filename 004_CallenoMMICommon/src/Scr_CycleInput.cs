/*
 * Collects the arguments of one canned cycle through a browser-hosted input page and turns them
 * back into NC block text. ShowCycleInput looks up the cycle's argument list and parses any
 * existing argument text into m_ArguValue, one entry per argument address in the same order. It
 * then loads the page and writes those values into its fields. Page Up/Down and the
 * ScrCanCycleDoInputOk action copy non-empty field values back into m_ArguValue. The action then
 * runs the combined axis check and InputOk, which builds the block string and raises DoInputOk.
 * Six flags track whether both the absolute and the incremental field of an axis pair hold values,
 * so that a conflict can be reported.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using MI.OpenInstaller.Utility;
using System.IO;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_CycleInput : ScreenBase
    {
        /// <summary>
        /// Receives the generated block text; it is raised from InputOk, which also returns the
        /// same string.
        /// </summary>
        public delegate void DoInputOkEventHandler(object sender, string BlockString);
        public event DoInputOkEventHandler DoInputOk;
        private OCBrowser OCB_CycleInput;
        /// <summary>
        /// Cycle definition for the G code passed to ShowCycleInput; its ArguAddr list fixes the
        /// order of m_ArguValue and of the generated arguments.
        /// </summary>
        private CanCycleUtil.CycleInfo GValue;
        /// <summary>
        /// Raw argument text handed to ShowCycleInput; spaces are removed from it before values are
        /// parsed.
        /// </summary>
        private string m_Argument = "";
        /// <summary>
        /// Holds one value per GValue.ArguAddr entry, matched by index; an empty string means the
        /// argument is left out of the block.
        /// </summary>
        private List<string> m_ArguValue = new List<string>();
        /// <summary>
        /// Name of the last component that took focus; CheckInputValue uses it to clear the flag of
        /// a field the user has emptied.
        /// </summary>
        private string m_InputField = "";
        /// <summary>
        /// Each flag is true while its axis field holds, or was given, a value. X/U, Y/V and Z/W
        /// each pair an absolute field with an incremental one, and a pair with both flags set
        /// triggers a warning.
        /// </summary>
        private bool IsXInput = false;
        private bool IsUInput = false;
        private bool IsYInput = false;
        private bool IsVInput = false;
        private bool IsZInput = false;
        private bool IsWInput = false;

        /// <summary>
        /// Occupies the same location and size as a panel in the same container.
        /// </summary>
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
        }

        /// <summary>
        /// Fills a panel as its child: origin at the panel's top-left corner, same size as the
        /// panel.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }

        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            switch (e.Action)
            {
                // Field values are stored first so that the check and the block generation both
                // see the latest edits; FinalCheck only shows a message, and InputOk runs whether
                // or not it fires.
                case "ScrCanCycleDoInputOk":
                    StoreInputValue();
                    FinalCheck();
                    InputOk();
                    break;
            }
        }

        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            // Both paging keys copy the current field values into m_ArguValue and run the axis
            // conflict warning.
            if (e.KeyCode == Keys.Next)  // Page Down
            {
                StoreInputValue();
            }
            if (e.KeyCode == Keys.Prior)  // Page Up
            {
                StoreInputValue();
            }
        }

        public override void On_Load(object sender, EventArgs e)
        {
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            PutTitleString(ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            OCB_CycleInput.RefreshEnabled = true;
            OCB_CycleInput.Focus();
            // The on-screen keyboard is placed directly below this screen, with its left edge
            // aligned and its top at this screen's bottom.
            SIPKeyBoard.Show(this.Left, this.Top + this.Height);

        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Browser refreshing stays off while the screen is hidden; On_Show turns it back on.
            OCB_CycleInput.RefreshEnabled = false;
            SIPKeyBoard.Hide();
        }

        public Scr_CycleInput()
        {
            CreateScreen();
            PreLoad();
        }

        private void CreateScreen()
        {
            ScreenName = "Scr_CycleInput";
            CloseButtonVisible = false;
        }

        public override void InitComponent()
        {
            // Guarded by isLoaded, so repeated calls from ShowCycleInput do nothing once the
            // screen is loaded.
            if (!this.isLoaded)
            {
                OCB_CycleInput = new OCBrowser();
                AddBrowserControlIntoScreen(OCB_CycleInput);
                OCB_CycleInput.HStretch = ReLayout.HStretch;
                OCB_CycleInput.VStretch = ReLayout.VStretch;
                OCB_CycleInput.Location = ReLayout.Point(0, 0);
                OCB_CycleInput.Size = new Size(this.Width, this.Height);
                OCB_CycleInput.BorderStyle = BorderStyle.Fixed3D;
                OCB_CycleInput.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_CycleInput_OnHintChanged);
                OCB_CycleInput.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_CycleInput_OnRequestEdit);
                OCB_CycleInput.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_CycleInput_OnFocusChanged);
                OCB_CycleInput.ForeColor = Color.Blue;
                // Refreshing stays off until On_Show enables it.
                OCB_CycleInput.RefreshEnabled = false;
                this.ClientSize = ReLayout.Size(724, 410);
                On_Load(this, null);
            }
        }

        /// <summary>
        /// Marks an axis field as entered as soon as the user starts editing it; CheckInputValue
        /// clears the mark again if the field ends up empty.
        /// </summary>
        void OCB_CycleInput_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            switch (e.ComponentName)
            {
                case "Inp_Abs_X": IsXInput = true; break;
                case "Inp_Inc_U": IsUInput = true; break;
                case "Inp_Abs_Y": IsYInput = true; break;
                case "Inp_Inc_V": IsVInput = true; break;
                case "Inp_Abs_Z": IsZInput = true; break;
                case "Inp_Inc_W": IsWInput = true; break;
                default: break;
            }
        }

        /// <summary>
        /// Remembers which component has focus, so CheckInputValue knows whose flag may need
        /// clearing.
        /// </summary>
        void OCB_CycleInput_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            m_InputField = e.ComponentName;
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rec = GetClientRect();
            // OnResize can run before InitComponent has created the browser, so the null check is
            // needed.
            if (OCB_CycleInput != null)
            {
                OCB_CycleInput.Location = new Point(rec.X, rec.Y);
                OCB_CycleInput.Size = new Size(rec.Width, rec.Height);
            }
            base.OnResize(e);
        }

        public override void SetChildFocus()
        {
            OCB_CycleInput.Focus();
        }

        void OCB_CycleInput_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Passes the browser's current hint line up to the screen's hint area.
            RaisePutHint(this, new ScreenBase.HintEventArgs(OCB_CycleInput.HintLine));
        }

        /// <summary>
        /// GCode selects the cycle and Argument holds existing argument text to prefill. The order
        /// matters: values are parsed before the page loads, the page loads before its fields are
        /// written, and the axis flags are derived from the filled fields last.
        /// </summary>
        public void ShowCycleInput(string GCode, string Argument)
        {
            m_Argument = Argument;
            GValue = Init.m_CanCycle.GetCycleInfo(GCode);
            // An empty cycle code means the G code has no cycle definition; after the message the
            // screen is left unchanged.
            if (GValue.CycleCodeValue.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::GCodeNotDefine"), ResMap.Lookup("MMI::CannedCycle::InputTitle"));
                return;
            }
            // Argument addresses are loaded on demand from the cycle file, and the info is then
            // fetched again to pick them up.
            if (!GValue.DataReady)
            {
                Init.m_CanCycle.UpdateCycleArguAddr(GCode, GValue.CycleFileName);
                GValue = Init.m_CanCycle.GetCycleInfo(GCode);
            }
            // Old values are discarded because FillInitVal appends one entry per argument rather
            // than overwriting.
            m_ArguValue.Clear();
            m_ArguValue.TrimExcess();
            InitComponent();
            FillInitVal();
            OCB_CycleInput.LoadPage(GValue.CycleFileName, true);
            OCB_CycleInput.Focus();
            FillValToInput();
            ResetInputHistory();
        }

        // 把參數填入上層輸入區
        private void FillValToInput()
        {
            for (int i = 0; i < GValue.ArguAddr.Count; i++)
            {
                // Each field is first set to an empty string and then to m_ArguValue[i], which
                // pairs with ArguAddr[i].
                OCB_CycleInput.ComponentProperty[GValue.ArguAddr[i].InputName + ".Value"] = "";
                OCB_CycleInput.ComponentProperty[GValue.ArguAddr[i].InputName + ".Value"] = m_ArguValue[i].ToString();
            }
        }

        // Private method 擷取參數值
        private string GetMacroValue(string arg, string macroAddr)
        {
            // Finds macroAddr in arg and returns the number written after it (digits, '-' and
            // '.'), or an empty string if the address is absent. Example: for arg "X10.5Z-3F100"
            // and macroAddr "Z", Z is found and the rest, "-3F100", yields "-3".
            string stmp = "";
            string tmp = "";
            if (arg.Length == 0)
            {
                return "";
            }
            char[] c;
            int a;
            // An address ending in a digit, such as R1, only matches when it is followed by '=',
            // so R1 does not match inside R10=.
            if (Utility.isNumber(macroAddr.Substring(macroAddr.Length - 1, 1)))  // 若參數文字以數值結尾, 需檢查數值後有等號
            {
                a = arg.IndexOf(macroAddr + "=");
            }
            else
            {
                a = arg.IndexOf(macroAddr);
                // For an address ending in a letter, a match preceded by a letter is part of a
                // longer address and is skipped. For example, R in "TR5R3" skips index 1 and
                // matches at index 3, giving "3". If no further match exists, IndexOf returns -1
                // and the loop ends.
                while (a > 0 && char.IsLetter(arg[a - 1]))
                {
                    a = arg.IndexOf(macroAddr, a + 1);
                }
            }
            if (a < 0)
            {
                return "";
            }
            // An optional '=' between the address and its value is skipped.
            if (arg.Substring(a + macroAddr.Length, 1) == "=")
            {
                stmp = arg.Substring(a + macroAddr.Length + 1);
            }
            else
            {
                stmp = arg.Substring(a + macroAddr.Length);
            }

            // Collects the leading numeric characters; the first other character ends the value.
            c = stmp.Trim().ToCharArray();
            for (int b = 0; b < c.Length; b++)
            {
                if ((c[b]>= '0' && c[b]<= '9') || (c[b]== '-' || c[b]== '.'))
                {
                    tmp += c[b].ToString();
                }
                else
                {
                    // Hitting '=' means the match was the start of another, longer address, so the
                    // search restarts in the remaining text. For example, with macroAddr R in
                    // "R1=3R2.5", the first R reads "1" and then meets '='; the retry on "1=3R2.5"
                    // returns "2.5".
                    if (c[b] == '=')
                    {
                        return GetMacroValue(stmp, macroAddr);
                    }
                    break;
                }
            }
            return tmp;
        }

        /// <summary>
        /// Fills m_ArguValue with one parsed value per argument address, in ArguAddr order;
        /// addresses absent from the argument text get an empty string.
        /// </summary>
        private void FillInitVal()
        {
            CanCycleUtil.InputInfo DataInput;
            List<CanCycleUtil.InputInfo> ArgAddr;
            string sInputVal;
            string NewGCodeStr = m_Argument.Replace(" ", "");
            ArgAddr = GValue.ArguAddr;
            for (int i = 0; i < ArgAddr.Count; i++)
            {
                sInputVal = "";
                DataInput = ArgAddr[i];
                sInputVal = GetMacroValue(NewGCodeStr, DataInput.MacroAddr);
                m_ArguValue.Add(sInputVal);
            }
        }

        /// <summary>
        /// Builds the block text from m_ArguValue and skips empty values. N becomes a sequence
        /// number placed in front. On the machine types checked below, every other address is
        /// written as address plus value. Otherwise the cycle file name decides where each argument
        /// goes: into the argument block, into a separate first block (Original) under a different
        /// address, or straight after the G code.
        /// </summary>
        public string InputOk()
        {
            int i;
            List<CanCycleUtil.InputInfo> ArgAddr;
            CanCycleUtil.InputInfo DataInput;
            string ArguString;
            string CycleGCode = "";
            string CycleGCodeAddr = "";
            string CycleArgument = "";
            string Original = "";
            string NargString = "";

            ArgAddr = GValue.ArguAddr;

            CycleGCode = GValue.CycleCodeValue;

            CycleGCodeAddr = Path.GetFileName(GValue.CycleFileName);

            for (i = 0; i < ArgAddr.Count; i++)
            {
                DataInput = ArgAddr[i];

                // Addresses of two or more characters not starting with ',' are emitted with '='.
                // DataInput is a copy of the list item (InputInfo is a struct), so the list keeps
                // the bare address.
                if (IsExtMacroAddr(DataInput.MacroAddr))
                {
                    DataInput.MacroAddr = DataInput.MacroAddr + "=";
                }
                ArguString = "";

                ArguString = m_ArguValue[i];
                if (ArguString.Length != 0)
                {
                    //檢查是否為 Special case
                    if (DataInput.MacroAddr == "N")
                    {
                        // The N value is zero-padded to four digits, so 12 becomes N0012, and it
                        // is placed in front of the whole block below.
                        ArguString = ArguString.PadLeft(4, '0');
                        NargString = DataInput.MacroAddr + ArguString;
                    }
                    else
                    {
                        if (Machine.isMill || Machine.isGG || Machine.isEHMC)
                        {
                            CycleArgument = CycleArgument + " " + DataInput.MacroAddr + ArguString;
                        }
                        else
                        {
                            switch (CycleGCodeAddr)
                            {
                                case "T.xml":
                                    // For T.xml each value is appended to the code itself, with no
                                    // address letter.
                                    CycleGCode = CycleGCode + ArguString;
                                    break;
                                case "G73.xml":
                                    // Example: D=1.5, E=0.5 and X=10 give Original " U1.5 R0.5"
                                    // and CycleArgument " X10"; the other file cases remap their
                                    // addresses into Original in the same way.
                                    if (DataInput.MacroAddr == "D")
                                    {
                                        Original = Original + " U" + ArguString;
                                    }
                                    else if (DataInput.MacroAddr == "E")
                                    {
                                        Original = Original + " R" + ArguString;
                                    }
                                    else
                                    {
                                        CycleArgument = CycleArgument + " " + DataInput.MacroAddr + ArguString;
                                    }
                                    break;
                                case "G74.xml":
                                    if (DataInput.MacroAddr == "D")
                                    {
                                        Original = Original + " W" + ArguString;
                                    }
                                    else if (DataInput.MacroAddr == "E")
                                    {
                                        Original = Original + " R" + ArguString;
                                    }
                                    else
                                    {
                                        CycleArgument = CycleArgument + " " + DataInput.MacroAddr + ArguString;
                                    }
                                    break;
                                case "G75.xml":
                                    if (DataInput.MacroAddr == "I")
                                    {
                                        Original = Original + " U" + ArguString;
                                    }
                                    else if (DataInput.MacroAddr == "K")
                                    {
                                        Original = Original + " W" + ArguString;
                                    }
                                    else if (DataInput.MacroAddr == "D")
                                    {
                                        Original = Original + " R" + ArguString;
                                    }
                                    else
                                    {
                                        CycleArgument = CycleArgument + " " + DataInput.MacroAddr + ArguString;
                                    }
                                    break;
                                case "G76.xml":
                                case "G77.xml":
                                    if (DataInput.MacroAddr == "E")
                                    {
                                        Original = Original + " R" + ArguString;
                                    }
                                    else
                                    {
                                        CycleArgument = CycleArgument + " " + DataInput.MacroAddr + ArguString;
                                    }
                                    break;
                                case "G78.xml":
                                    if (DataInput.MacroAddr == "K")
                                    {
                                        Original = Original + " P" + ArguString;
                                    }
                                    else if (DataInput.MacroAddr == "C" || DataInput.MacroAddr == "A")
                                    {
                                        // C and A are written as bare values, with no address
                                        // letter.
                                        Original = Original + " " + ArguString;
                                    }
                                    else if (DataInput.MacroAddr == "D")
                                    {
                                        Original = Original + " Q" + ArguString;
                                    }
                                    else if (DataInput.MacroAddr == "B")
                                    {
                                        Original = Original + " R" + ArguString;
                                    }
                                    else
                                    {
                                        CycleArgument = CycleArgument + " " + DataInput.MacroAddr + ArguString;
                                    }
                                    break;
                                default:
                                    CycleArgument = CycleArgument + " " + DataInput.MacroAddr + ArguString;
                                    break;
                            }
                        }
                    }

                }
            }
            // Without remapped arguments the result is a single block ending in ';'.
            if (Original.Length == 0)
            {
                CycleGCode = CycleGCode + " " + CycleArgument + ";";
            }
            else
            {
                // CycleArgument and Original both start with a space, so the code is followed by
                // two spaces. Continuing the G73 example with CycleCodeValue G73, this gives "G73
                // U1.5 R0.5;", a newline, and then "G73  X10;".
                CycleGCode = CycleGCode + " " + Original + ";\n" + CycleGCode + " " + CycleArgument + ";";
            }
            if (NargString != "")
            {
                // The sequence number prefixes only the first line.
                CycleGCode = NargString + " " + CycleGCode;
            }
            // Subscribers receive the same string that is returned.
            if (DoInputOk != null)
            {
                DoInputOk(this, CycleGCode);
            }
            return CycleGCode;
        }

        /// <summary>
        /// 判斷是否為延伸巨集位址
        /// </summary>
        private bool IsExtMacroAddr(string MacroAddr)
        {
            // For example, "Q" and ",C" are not extended addresses, but "R1" is, so InputOk writes
            // it as "R1=".
            if ((MacroAddr.Length >= 2) && (!MacroAddr.StartsWith(",")))
                return true;
            return false;
        }

        private void CheckInputValue()
        {
            // Clears the flag of the focused field if that field is now empty. It then warns for
            // each axis pair whose absolute and incremental fields are both flagged; it only warns
            // and changes no values.
            if (OCB_CycleInput.ComponentProperty[m_InputField + ".Value"] == "")
            {
                switch (m_InputField)
                {
                    case "Inp_Abs_X": IsXInput = false; break;
                    case "Inp_Inc_U": IsUInput = false; break;
                    case "Inp_Abs_Y": IsYInput = false; break;
                    case "Inp_Inc_V": IsVInput = false; break;
                    case "Inp_Abs_Z": IsZInput = false; break;
                    case "Inp_Inc_W": IsWInput = false; break;
                    default: break;
                }
            }
            if (IsXInput && IsUInput)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::Cannot_X_U"), ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            }
            if (IsYInput && IsVInput)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::Cannot_Y_V"), ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            }
            if (IsZInput && IsWInput)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::Cannot_Z_W"), ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            }
        }

        private void ResetInputHistory()
        {
            // Derives all six flags from the field values that FillValToInput has just written, so
            // prefilled arguments count as entered.
            if (OCB_CycleInput.ComponentProperty["Inp_Abs_X.Value"] == "")
            {
                IsXInput = false;
            }
            else
            {
                IsXInput = true;
            }
            if (OCB_CycleInput.ComponentProperty["Inp_Inc_U.Value"] == "")
            {
                IsUInput = false;
            }
            else
            {
                IsUInput = true;
            }
            if (OCB_CycleInput.ComponentProperty["Inp_Abs_Y.Value"] == "")
            {
                IsYInput = false;
            }
            else
            {
                IsYInput = true;
            }
            if (OCB_CycleInput.ComponentProperty["Inp_Inc_V.Value"] == "")
            {
                IsVInput = false;
            }
            else
            {
                IsVInput = true;
            }
            if (OCB_CycleInput.ComponentProperty["Inp_Abs_Z.Value"] == "")
            {
                IsZInput = false;
            }
            else
            {
                IsZInput = true;
            }
            if (OCB_CycleInput.ComponentProperty["Inp_Inc_W.Value"] == "")
            {
                IsWInput = false;
            }
            else
            {
                IsWInput = true;
            }
        }

        private void FinalCheck()
        {
            // Shows one combined warning if any axis pair has both fields set; it returns nothing
            // and does not stop the caller.
            if ((IsXInput && IsUInput) || (IsZInput && IsWInput) || (IsYInput && IsVInput))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::Cannot_XU_YV_ZW"), ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            }
        }
        
        private void StoreInputValue()
        {
            // Runs the conflict check, then copies each field's value into m_ArguValue by index.
            string[] sValue = new string[GValue.ArguAddr.Count];
            CanCycleUtil.InputInfo DataInput;
            CheckInputValue();
            for (int i = 0; i < GValue.ArguAddr.Count; i++)
            {
                DataInput = GValue.ArguAddr[i];
                sValue[i] = OCB_CycleInput.ComponentProperty[DataInput.InputName + ".Value"];
                // Only non-empty fields overwrite, so an emptied field keeps its earlier value in
                // m_ArguValue.
                if (sValue[i].Length > 0)
                {
                    m_ArguValue[i] = sValue[i];
                }
            }
        }

    }
}
