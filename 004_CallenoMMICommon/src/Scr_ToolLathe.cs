/*
 * Lathe tool-offset screen that shows and edits the wear, geometry length and nose data of the
 * controller's lathe tool table through one browser control whose layout comes from a page file.
 * An action picks the table type in ShowMenuToolSet, which relabels and shows or hides the grid
 * columns in ChangeToolTable and then fills them from Cnc.ToolTable.Lathe in UpdateToolLatheData;
 * a 300 ms timer repeats that fill while the screen is visible. Editing runs in two steps:
 * OnRequestEdit checks permission and saves the cell's old text, then OnEditorClose parses the
 * input line (mode letter A or I, axis prefix, or bare number), normalizes it and passes it to
 * UpdateToolData, which writes the tool back. Focus changes keep the shared cursor fields (field
 * name, row, column, tool number) that UpdateToolData relies on. Per-table arrays remember the
 * last focused cell and page, so switching tables returns to them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using static Calleno.OpenCNC.Cnc;


namespace Calleno.MMICommon
{
    /// <summary>
    /// Summary description for Scr_ToolLathe.
    /// </summary>
    public class Scr_ToolLathe : ScreenBase
    {
        /// <summary>
        /// Browser control that hosts the whole table. It is created in InitComponent, so it is
        /// still null before that, which OnResize checks for.
        /// </summary>
        private Calleno.MMICommon.OBControl.OB_Extension OCB_ToolTable; 
        /// <summary>
        /// Drives the periodic page refresh. It is enabled only between On_Show and On_Hide.
        /// </summary>
        private Timer tmr_300ms;

        /// <summary>
        /// Rows per page and page count. On_Load changes them to 8 and 12 on the new MMI, so both
        /// layouts cover tool numbers 1 to 96 (12 x 8 or 8 x 12).
        /// </summary>
        private int ToolsPerPage = 12;
        private int MaxPageCount = 8;
        /// <summary>
        /// PageNo is zero-based. ToolCursorNo is the one-based tool number of the focused row,
        /// built as PageNo * ToolsPerPage + PageRowNo; for example page 2, row 5 at 12 per page
        /// gives tool 29.
        /// </summary>
        private int PageNo;
        private int ToolCursorNo;
        /// <summary>
        /// PageRowNo is the one-based row parsed from the focused component's "[n]" index.
        /// PageColNo is the zero-based column taken from the last digit of its field name.
        /// </summary>
        private int PageRowNo;
        private int PageColNo;

        /// <summary>
        /// ToolFieldName holds the field part of the focused component, such as "Field2".
        /// InputFieldName holds its full name and is used to write the cell's Value after an edit.
        /// </summary>
        private string ToolFieldName = "";
        private string InputFieldName = "";
        /// <summary>
        /// Both arrays are indexed by (int)TableType and remember the focused component and page
        /// for each table, so ChangeToolTable can restore them. On_Load allocates them, so they
        /// must exist before any table is shown.
        /// </summary>
        private string[] PageFocusComponent;
        private int[] PageFocusNo;
        /// <summary>
        /// Decimal places used for rounding and for hint text. NormalizeValue sets it as a side
        /// effect from the control precision, adding one place when not in SI units.
        /// </summary>
        private int m_FloatPoint;
        /// <summary>
        /// Axis name taken from an input prefix. It is kept until UpdateToolData consumes it and
        /// clears it.
        /// </summary>
        private string m_AxisName;

        /// <summary>
        /// Current table; it stays None until ShowMenuToolSet sets it. Its int value is added to
        /// 4010 to select that table's absolute/incremental registry flag: 4010 wear, 4011 length,
        /// 4012 nose.
        /// </summary>
        private ToolSetType TableType = ToolSetType.None;
        private enum ToolSetType
        {
            None = -1,
            Wear = 0,
            Length,
            Nose
        }

        /// <summary>
        /// Cell text saved when editing starts. It is written back when input is rejected, or when
        /// only a mode letter was typed.
        /// </summary>
        private string m_oldString = "";
        /// <summary>
        /// Kind of input line that AnalysisInput found: a leading A/I mode letter, an axis prefix,
        /// or a plain value.
        /// </summary>
        private enum InpFormat
        {
            prefix_mode = 0,
            prefix_axis,
            nonPrefix
        }

        #region work with modeless window and timer based dialog - flags
        /// <summary>
        /// Gives keyboard focus to the table control so grid navigation keys reach it.
        /// </summary>
        public override void SetChildFocus()
        {
            this.OCB_ToolTable.Focus();
        }

        /// <summary>
        /// Stores the line text in InputLineValue, which AnalysisInput parses when the cell editor
        /// closes.
        /// </summary>
        public override void ReadInputLine(string Value)
        {
            this.InputLineValue = Value;
        }
        #endregion

        /// <summary>
        /// Sets the size and name before PreLoad, then maps several browser action names onto the
        /// table handlers. Three names lead to the wear table, one of which leaves the function-key
        /// menu unchanged.
        /// </summary>
        public Scr_ToolLathe()
        {
            CreateScreen();
            PreLoad();

            AddAction("ShowMenuToolSetLathe",new DoActionHandler(DoShowMenuToolWear));
            AddAction("ShowMenuToolSetWithoutFenuLathe",new DoActionHandler(DoShowMenuToolWearWithoutFenu));
            AddAction("DoSetToolNose",new DoActionHandler(DoShowMenuToolNose));
            AddAction("DoSetToolLength",new DoActionHandler(DoShowMenuToolLength));
            AddAction("DoSetToolWear",new DoActionHandler(DoShowMenuToolWear));
            AddAction("DoToolWearLathe", new DoActionHandler(DoShowMenuToolWear));
        }

        /// <summary>
        /// Only switches to this screen, without choosing a table type or refreshing data.
        /// </summary>
        private void ShowToolWear()
        {
            this.RaiseSwitchScreen(this, true);
        }

        /// <summary>
        /// Shows the wear table, then selects the function-key menu by machine kind: "Offset" for a
        /// lathe on the new MMI, otherwise "MenuToolSet".
        /// </summary>
        private void DoShowMenuToolSet()
        {
            DoShowMenuToolWear(this, new EventArgs());
            if (Machine.isNewMMI && Machine.isLathe)
            {
                CustomApi.ChangeFenuDependOnType("Offset", 1);
            }
            else
            {
                CustomApi.ChangeFenuDependOnType("MenuToolSet", 1);
            }
        }

        /// <summary>
        /// Same as the wear handler, except that the current function-key menu is left as it is.
        /// </summary>
        private void DoShowMenuToolWearWithoutFenu(object sender, EventArgs e)
        {
            this.RaiseSwitchScreen(this,true);
            ShowMenuToolSet(ToolSetType.Wear,false);
        }

        private void DoShowMenuToolWear(object sender, EventArgs e)
        {
            this.RaiseSwitchScreen(this,true);
            ShowMenuToolSet(ToolSetType.Wear,true);
        }

        private void DoShowMenuToolNose(object sender, EventArgs e)
        {
            this.RaiseSwitchScreen(this,true);
            ShowMenuToolSet(ToolSetType.Nose,true);
        }
        
        private void DoShowMenuToolLength(object sender, EventArgs e)
        {
            this.RaiseSwitchScreen(this,true);
            ShowMenuToolSet(ToolSetType.Length,true);
        }

        /// <summary>
        /// Sets TableType first, because ChangeToolTable indexes the per-table focus arrays by it.
        /// It then picks the header caption and the abs/inc caption from that table's registry
        /// flag, rebuilds the columns and fills the current page.
        /// </summary>
        private void ShowMenuToolSet(ToolSetType type,bool ChangeFenu)
        {
            base.RaiseSwitchScreen(this,true);
            this.Location = ReLayout.Point(0, 30);
            TableType = type;

            // The ChangeToolTable argument is 0 for wear, 1 for length and 2 for nose. Wear and
            // None both go through the default branch.
            switch(type)
            {
                case ToolSetType.Length:
                    this.OCB_ToolTable.ComponentProperty["Lab_ToolComp.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolLength");
                    if (Cnc.RegistryVar[4011] == 0)
                        this.OCB_ToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::AbsInput");
                    else
                        this.OCB_ToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::IncInput");

                    ChangeToolTable(1);
                    break;

                case ToolSetType.Nose:
                    this.OCB_ToolTable.ComponentProperty["Lab_ToolComp.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolNose");
                    if (Cnc.RegistryVar[4012] == 0)
                        this.OCB_ToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::AbsInput");
                    else
                        this.OCB_ToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::IncInput");

                    ChangeToolTable(2);
                    break;

                default:
                    this.OCB_ToolTable.ComponentProperty["Lab_ToolComp.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolWear");
                    if (Cnc.RegistryVar[4010] == 0)
                        this.OCB_ToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::AbsInput");
                    else
                        this.OCB_ToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::IncInput");

                    ChangeToolTable(0);
                    break;
            }

            // ChangeToolTable has just restored PageNo from PageFocusNo, so this shows the page
            // last viewed in this table.
            this.UpdateToolLatheData(this.PageNo);

            if (ChangeFenu)
            {
                if (Machine.isNewMMI && Machine.isLathe)
                {
                    CustomApi.ChangeFenuDependOnType("Offset", 1);
                }
                else
                {
                    CustomApi.ChangeFenuDependOnType("MenuToolSet", 1);
                }   
            }
            
        }

        // 熱鍵 -------------------------------------
        public override void ProcessAction(Object sender, ActionEventArgs e)
        {
            switch (e.Action)
            {
                // From the wear table, the Offset action forwards to DoSetToolLength, so a second
                // press moves on to the length table. The other tables ignore it.
                case "ShowMenuOffset":
                    if ((int)TableType == (int)ToolSetType.Wear)
                    {
                        base.RaiseBrowserAction(this, new ActionEventArgs("DoSetToolLength"));
                        MMIApi.IsOffsetHit = true;
                    }
                    break;
            }
        }
        
        public override void ScreenKeyDown(Object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.F9:
                    RaiseShowHelp(this, new CncHelpEventArgs("HelpLatheTool.htm", ""));
                    break;

                // Page Down advances one page and wraps, so with 8 pages, page 7 goes to 0. The
                // page is saved for this table and the cursor tool number is rebuilt on the same
                // row.
                case Keys.Next:
                    PageNo++;
                    if (PageNo >= MaxPageCount)
                        PageNo = 0;

                    PageFocusNo[(int)TableType] = PageNo;
                    ToolCursorNo = PageNo * this.ToolsPerPage + PageRowNo;

                    UpdateToolLatheData(PageNo);
                    break;

                // Page Up wraps the other way: page 0 goes to MaxPageCount - 1.
                case Keys.Prior:
                    PageNo--;
                    if (PageNo < 0)
                        PageNo = MaxPageCount - 1;

                    PageFocusNo[(int)TableType] = PageNo;
                    ToolCursorNo = PageNo * this.ToolsPerPage + PageRowNo;
                    UpdateToolLatheData(PageNo);
                    break;

                case Keys.Escape:
                    break;

            }
        }

        // Task Bar 動作 ---------------------------
        
        public override void On_Load(Object sender, EventArgs e)
        {
            // Loads the grid layout, then resets paging and the per-table memory. The four-slot
            // arrays cover TableType indexes 0 to 2, and every entry starts as an empty name or
            // page 0.
            OCB_ToolTable.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\ToolLathe.xml"),true);

            this.PageNo = 0;
            this.m_AxisName = "";
            this.PageFocusComponent = new string[4]{ "", "", "", "" };
            this.PageFocusNo = new int[4];

            // The new MMI shows fewer rows per page and more pages, keeping the same 96 tools
            // reachable.
            if (Machine.isNewMMI)
            {
                this.ToolsPerPage = 8;
                this.MaxPageCount = 12;
            }

            OnResize(e);
        }

        /// <summary>
        /// Turns on browser refresh and the 300 ms timer so the page is re-read from the tool table
        /// while visible. On_Hide turns both off again.
        /// </summary>
        public override void On_Show(Object sender, ActionEventArgs e)
        {
            OCB_ToolTable.BringToFront();
            SetChildFocus();
            tmr_300ms.Enabled = true;

            OCB_ToolTable.RefreshEnabled = true;
            OCB_ToolTable.UpdateCoordData(true);   
        }

        /// <summary>
        /// Re-reads the current page on every tick, so values changed elsewhere in the controller
        /// appear without any key press.
        /// </summary>
        private void tmr_300ms_Tick(object sender, System.EventArgs e)
        {
            UpdateToolLatheData(PageNo); 
        }

        public override void On_Hide(Object sender, ActionEventArgs e)
        {
            // 把界面重新變成只有等待資料的狀態
            tmr_300ms.Enabled = false;
            OCB_ToolTable.UpdateCoordData(false);

            OCB_ToolTable.RefreshEnabled = false;
        }

        // 自行實作 Method -------------------------
        public override void InitComponent()
        {
            // Builds the control and timer once. The isLoaded guard stops a repeat call from
            // adding a second control or a second Tick handler.
            if (!isLoaded)
            {
                this.OCB_ToolTable = new Calleno.MMICommon.OBControl.OB_Extension();
                this.tmr_300ms = new Timer();
                // 
                // Component Tab : OCB_Tool
                //  
                this.OCB_ToolTable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
                this.OCB_ToolTable.HStretch = ReLayout.HStretch;
                this.OCB_ToolTable.VStretch = ReLayout.VStretch;
                this.OCB_ToolTable.Location = new System.Drawing.Point(0,0);
                this.OCB_ToolTable.Size = new System.Drawing.Size(this.Width,this.Height);
                // Five browser events drive the screen: focus tracking, editor close (apply the
                // input), error messages, hint text and edit requests.
                this.OCB_ToolTable.OnFocusChanged += new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventHandler(this.OCB_ToolTable_OnFocusChanged);
                this.OCB_ToolTable.OnEditorClose += new Calleno.OpenCNC.Forms.OCBrowser.EditorCloseEventHandler(this.OCB_ToolTable_OnEditorClose);
                this.OCB_ToolTable.OnErrorMessage += new Calleno.OpenCNC.Forms.OCBrowser.ErrorMessageEventHandler(this.OCB_ToolTable_OnErrorMessage);
                this.OCB_ToolTable.OnHintChanged += new Calleno.OpenCNC.Forms.OCBrowser.HintChangedEventHandler(this.OCB_ToolTable_OnHintChanged);
                this.OCB_ToolTable.OnRequestEdit += new Calleno.OpenCNC.Forms.OCBrowser.RequestEditEventHandler(this.OCB_ToolTable_OnRequestEdit);
                this.OCB_ToolTable.BackColor = Color.FromArgb(208,208,208);

                // Refresh and timer start switched off; only On_Show enables them.
                this.OCB_ToolTable.RefreshEnabled = false;
                this.tmr_300ms.Interval = 300;
                this.tmr_300ms.Enabled = false;
                this.tmr_300ms.Tick += new System.EventHandler(this.tmr_300ms_Tick);

                this.AddBrowserControlIntoScreen(this.OCB_ToolTable);
                // On_Load runs here with null arguments, loading the layout right after the
                // control is added to the screen.
                On_Load(this,null);

            }
        }

        private void CreateScreen()
        {
            this.ClientSize = ReLayout.Size(724, 410);
            base.ScreenName = "Scr_ToolLathe";
        }

        private void OCB_ToolTable_OnHintChanged(object sender, Calleno.OpenCNC.Forms.OCBrowser.HintChangedEventArgs e)
        {
            // Forwards the browser's current hint line to the host's hint area.
            RaisePutHint(this, new HintEventArgs(OCB_ToolTable.HintLine));
        }

        private void OCB_ToolTable_OnErrorMessage(object sender, Calleno.OpenCNC.Forms.OCBrowser.ErrorMessageEventArgs e)
        {
            // Marks each browser error message as handled. Input errors are reported by this
            // screen's own message boxes instead.
            e.bHandled = true;
        }

        private void OCB_ToolTable_OnEditorClose(object sender, Calleno.OpenCNC.Forms.OCBrowser.EditorCloseEventArgs e)
        {
            // Applies the typed line when the cell editor closes. The order matters: validate
            // first, then remember an axis prefix, then apply a mode switch, and only then
            // normalize and write.
            int InputMode = 0;

            string prefix_Mode;
            string prefix_axis;
            string rootPart;
               
            InpFormat inptype = AnalysisInput(out prefix_Mode, out prefix_axis, out rootPart);
            // On rejection the cell gets its old text back. The error box appears only if
            // something was typed, so closing with an empty line just restores the cell.
            if (CheckInpFormatValid(inptype, rootPart) == false)
            {
                OCB_ToolTable.ComponentProperty[InputFieldName + ".Value"] = m_oldString;

                if (rootPart.Length != 0 || prefix_axis.Length != 0 || prefix_Mode.Length != 0)
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));

                return;
            }

            // Kept in a field rather than a local, because UpdateToolData reads it to pick the
            // axis and clears it afterwards.
            if (prefix_axis.Length != 0)
                m_AxisName = prefix_axis;

            // A mode letter changes this table's registry flag first. A lone "I" just switches to
            // incremental and restores the cell without writing anything.
            if (prefix_Mode.Length != 0)
            {
                ChangeInputMode(prefix_Mode);
                if (rootPart.Length == 0)
                {
                    OCB_ToolTable.ComponentProperty[InputFieldName + ".Value"] = m_oldString;
                    return;
                } 
            }

			long axisID;
			double axisOffset;            
            // getNormalizeVal runs before m_FloatPoint is read as the second argument, so rounding
            // uses the precision it just set. For example, precision 2 in SI units with "1500" and
            // no decimal point gives 1.5, rounded to 3 places.
            double inputNormalVal = Math.Round(this.getNormalizeVal(rootPart), m_FloatPoint);
            string InputValue = inputNormalVal.ToString();
            // In the length table, an axis-prefixed entry is passed with the one-based axis id to
            // GetToolLength. Its result is written as an absolute length (mode 0), whatever the
            // table's flag says.
            if (TableType == ToolSetType.Length && prefix_axis.Length != 0)
            {
                axisID = Machine.Axis.GetID(m_AxisName) + 1;
                axisOffset = Convert.ToDouble(InputValue);
                InputValue = Calleno.OpenCNC.Cnc.ToolTable.Lathe.GetToolLength(axisID, axisOffset).ToString();
                InputMode = 0;
            }
            else
                InputMode =  Cnc.RegistryVar[4010 + (int)TableType];
            
            this.UpdateToolData(InputMode, InputValue);
            // Repaints the whole page afterwards, so the cells show the stored tool values rather
            // than the text UpdateToolData put into the edited cell.
            UpdateToolLatheData(this.PageNo);
            this.OCB_ToolTable.Focus();
        }

        private void OCB_ToolTable_OnRequestEdit(object sender, Calleno.OpenCNC.Forms.OCBrowser.RequestEditEventArgs e)
        {
            // Raised first so the host can supply the input line through ReadInputLine before the
            // editor closes.
            this.RaiseReadInputLine(this, this);

            string ActionText = "";
            // Each table has its own permission action name, checked against AuthoManager before
            // editing is allowed.
            if ((int)this.TableType == (int)ToolSetType.Wear)
                ActionText = "EditToolWear";
            else if (this.TableType == ToolSetType.Length)
                ActionText = "EditToolLength";
            else if (this.TableType == ToolSetType.Nose)
                ActionText = "EditToolNose";

            // Without permission the request is marked handled, and the method returns before the
            // old value is saved.
            if (AuthoManager.CheckActionValid(ActionText) == false)
            {
                e.bHandled = true;
                return;
            }
            
            // Saved so OnEditorClose can restore the cell on bad input.
            m_oldString = OCB_ToolTable.ComponentProperty[e.ComponentName + ".Value"];

            // While a cycle is running or in feed hold, only wear can be edited. Length and nose
            // requests are marked handled and a warning is shown.
            if (Machine.Status.isCycleStartOrFeedHold)
            {
                switch (TableType)
                {
                    case ToolSetType.Wear:
                        break;
                    default:
                        e.bHandled = true;
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4T::SetToolLengthInthibit"),ResMap.Lookup("MMI::Tool4T::Title"));
                        break;
                }
            }
        }

        /// <summary>
        /// Rules per input kind: a bare value must be numeric, and an axis prefix is accepted only
        /// in the length table. A mode letter is refused on the nose direction cell (Nose table,
        /// Field3) and may stand alone with no value.
        /// </summary>
        private bool CheckInpFormatValid(InpFormat inpType, string rootPart)
        {
            switch (inpType)
            {
                case InpFormat.nonPrefix:
                    return Utility.isNumber(rootPart);

                case InpFormat.prefix_axis:
                    if (TableType != ToolSetType.Length)
                        return false;
                    return Utility.isNumber(rootPart);
                
                case InpFormat.prefix_mode:
                    if (TableType == ToolSetType.Nose && ToolFieldName == "Field3")
                        return false;
                    return (rootPart.Length == 0) ? true : Utility.isNumber(rootPart);
                
                default:
                    return false;
            }
        }

        private InpFormat AnalysisInput(out string prefix_Mode, out string prefix_axis, out string rootPart)
        {
            prefix_Mode = "";
            prefix_axis = "";
            rootPart = "";

            // An empty line yields a plain value with empty text.
            if (InputLineValue.Length <= 0)
                return InpFormat.nonPrefix;
                
            string Sumbol;
            int equalPos = InputLineValue.IndexOf("=");
           
            if (equalPos >= 0)
            {
                Sumbol = InputLineValue.Substring(0, equalPos);
                if (Machine.Axis.isEnable(Sumbol) && Machine.Axis.isVisible(Sumbol) && Machine.Axis.isLinear(Sumbol))
                {
                    prefix_axis = Sumbol;
                    rootPart = InputLineValue.Substring(equalPos + 1);
                }
                else
                    rootPart = InputLineValue;
            }
            else
            {
                Sumbol = InputLineValue.Substring(0, 1);
                if (Sumbol == "A" || Sumbol == "I")
                {
                    prefix_Mode = Sumbol;
                    rootPart = InputLineValue.Substring(1);
                }
                else if (Machine.Axis.isEnable(Sumbol) && Machine.Axis.isVisible(Sumbol) && Machine.Axis.isLinear(Sumbol))
                {
                    prefix_axis = Sumbol;
                    rootPart = InputLineValue.Substring(1);
                }
                else
                    rootPart = InputLineValue;
            }

            // The branches above set at most one prefix; these checks turn that into the result
            // kind.
            if (prefix_Mode.Length != 0)
                return InpFormat.prefix_mode;

            if (prefix_axis.Length != 0)
                return InpFormat.prefix_axis;

            return InpFormat.nonPrefix;
        }

        /// <summary>
        /// Integer entries are scaled to display units through NormalizeValue when NeedToNormalize
        /// allows it. If the Int64 conversion throws, the text falls through to a plain double
        /// conversion.
        /// </summary>
        private double getNormalizeVal(string inputVal)
        {
            if (NeedToNormalize(inputVal))
            {
                try
                {
                    return NormalizeValue(Convert.ToInt64(inputVal));
                }
                catch { } 
            }

            return Convert.ToDouble(inputVal);
        }

        /// <summary>
        /// Scaling applies only in standard decimal mode and only to text without a '.': "25" is
        /// scaled, "25." is taken as written. The nose direction cell is never scaled.
        /// </summary>
        private bool NeedToNormalize(string inputVal)
        {
            if (TableType == ToolSetType.Nose && ToolFieldName == "Field3")
                return false;

            if (inputVal.IndexOf(".") < 0)
            {
                if (Machine.Param.isStdDecType)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Writes 0 (absolute) or 1 (incremental) to this table's flag at 4010 + TableType and
        /// updates the caption. Any other letter changes nothing.
        /// </summary>
        private void ChangeInputMode(string inpMode)
        {
            if (inpMode == "A")
            {
                Cnc.RegistryVar[4010 + (int)TableType] = 0;
                OCB_ToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::AbsInput");
            }
            else if (inpMode == "I")
            {
                Cnc.RegistryVar[4010 + (int)TableType] = 1;
                OCB_ToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::IncInput");
            }
        }

        /// <summary>
        /// Fits the table to the client rectangle. The null check is there because the form can
        /// resize, for example when CreateScreen sets ClientSize, before InitComponent creates the
        /// control.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle ClientRect = GetClientRect();

            if (OCB_ToolTable != null)
            {
                this.OCB_ToolTable.Location = new System.Drawing.Point(ClientRect.X, ClientRect.Y);
                this.OCB_ToolTable.Size = new System.Drawing.Size(ClientRect.Width, ClientRect.Height);
            }

            base.OnResize(e);
        }

        /// <summary>
        /// Builds the column layout for function 0 (wear), 1 (length), 2 (nose) or 3 (angle). It
        /// first restores this table's last focused cell, or else the first cell of row 1, and its
        /// last page, then rebuilds ToolCursorNo on the kept row.
        /// </summary>
        private void ChangeToolTable(int Function)
        {
            int i = 0;
            int j = 0;

            if (PageFocusComponent[(int)TableType].Length > 0)
            {
                OCB_ToolTable.SetFocusTo(PageFocusComponent[(int)TableType]);
            }
            else
            {
                OCB_ToolTable.SetFocusTo("TableLathe.Inp_Field1[1]");
            }

            this.PageNo = PageFocusNo[(int)TableType];
            this.ToolCursorNo = PageNo * this.ToolsPerPage + PageRowNo;
     
            // For wear and length, one input column is shown per enabled axis (CountOfEnabled) and
            // the rest up to 6 are hidden. Column 3 gets the "Double:L" input format.
            if (Function < 2)
            {
                for (i = 1; i <= this.ToolsPerPage; i++)
                {
                    for (j = 1; j <= Machine.Axis.CountOfEnabled; j++)
                    {
                        OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "True";
                        if (j == 3)
                            OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field" + j.ToString() + "[" + i.ToString() + "].InputFormat"] = "Double:L";
                    }

                    for (j = Machine.Axis.CountOfEnabled + 1; j <= 6; j++)
                    {
                        OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "False";
                    }
                }

                // Header labels count only enabled, visible, linear axes, so j is always the next
                // free header. For example, with qualifying axes at slots 0 and 2, headers 1 and 2
                // name those axes and headers 3 to 6 are blanked.
                j = 1;
                for (i = 0; i < 6; i++)
                {
                    if (Machine.Axis.isEnable(i) && Machine.Axis.isVisible(i) && Machine.Axis.isLinear(i))
                    {
                        OCB_ToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Visible"] = "True";

                        if (Function == 0)
                            OCB_ToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = Machine.Axis.GetName(i) + ResMap.Lookup("MMI::Tool4T::ToolAxisWear");
                        if (Function == 1)
                            OCB_ToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = Machine.Axis.GetName(i) + ResMap.Lookup("MMI::Tool4T::ToolAxisLength");
                        
                        j++;
                    }
                }

                for (i = j; i <= 6; i++)
                {
                    OCB_ToolTable.ComponentProperty["Lab_Field" + i.ToString() + ".Caption"] = "";
                }
            }

            // For nose, three columns are shown: radius, radius wear and direction, which takes
            // whole numbers ("Long"). Columns 4 to 6 are hidden and unlabeled.
            if (Function == 2)
            {
                for (i = 1; i <= this.ToolsPerPage; i++)
                {
                    for (j = 1; j <= 3; j++)
                    {
                        OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "True";
                        if (j == 1) OCB_ToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = ResMap.Lookup("MMI::Tool4T::ToolNoseRadius");
                        if (j == 2) OCB_ToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = ResMap.Lookup("MMI::Tool4T::ToolNoseWear");
                        if (j == 3)
                        {
                            OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field" + j.ToString() + "[" + i.ToString() + "].InputFormat"] = "Long";
                            OCB_ToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = ResMap.Lookup("MMI::Tool4T::ToolNoseDir");
                        }

                    }

                    for (j = 4; j <= 6; j++)
                    {
                        OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "False";
                        OCB_ToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = "";
                    }
                }
            }

            // Function 3 shows a single angle column and hides columns 2 to 6.
            if (Function == 3)
            {
                for (i = 1; i <= this.ToolsPerPage; i++)
                {
                    OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field1[" + i.ToString() + "].Visible"] = "True";
                    OCB_ToolTable.ComponentProperty["Lab_Field1.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolAngle");
                    for (j = 2; j <= 6; j++)
                    {
                        OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "False";
                        OCB_ToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = "";
                    }
                }
            }
        } //void ChangeToolTable()

        /// <summary>
        ///  get the editor cell component name, row and column value when focus is changed
        /// </summary>
        private void OCB_ToolTable_OnFocusChanged(object sender, Calleno.OpenCNC.Forms.OCBrowser.BrowserEventArgs e)
        {
            string ComponentName = "";
            string InputRow = "";
            int StartPos = 0;
            int MidPos = 0;
            int EndPos = 0;

            try
            {
                // Parses names of the form "TableLathe.Inp_Field2[5]" into ToolFieldName "Field2",
                // row 5, column index 1 and tool PageNo * ToolsPerPage + 5. InputFieldName is set
                // first, so it always follows focus. A name without "Inp_" or brackets throws
                // inside the try: fields assigned before the throw keep their new values, and
                // later ones keep their old values.
                InputFieldName = e.ComponentName;
                
                ComponentName = e.ComponentName;
                StartPos = ComponentName.IndexOf("Inp_");
                MidPos = ComponentName.IndexOf("[");
                EndPos = ComponentName.IndexOf("]");
                ToolFieldName = ComponentName.Substring(StartPos + 4, MidPos - StartPos - 4);
                InputRow = ComponentName.Substring(MidPos + 1, EndPos - MidPos - 1);
                PageRowNo = Convert.ToInt32(InputRow);
                
                PageColNo = Convert.ToInt32(ToolFieldName.Substring(ToolFieldName.Length - 1, 1)) - 1;
                ToolCursorNo = PageNo * ToolsPerPage + Convert.ToInt32(InputRow);
                // Remembered per table, so switching back to this table refocuses this cell.
                PageFocusComponent[(int)TableType] = e.ComponentName;
            }
            catch { }
        }

        /// <summary>
        /// Writes one edited value into tool ToolCursorNo. It first picks the axis slot Row, then
        /// branches on table type and mode. Each write goes through PutLatheTool with a tag naming
        /// which compensation changed.
        /// </summary>
        private void UpdateToolData(int InputMode, string InputValue)
        {
            TLatheTool tempLatheTool = null;
            int i = 0;
            int Row = 0;
            // Copied before the axis loop below clears m_AxisName; the length branch still needs
            // it to decide on the wear reset.
            string axisName = this.m_AxisName;
            double MaxHigh = 0;

            Row = 0;
            // Without an axis prefix, the focused column is mapped to an axis slot by counting
            // slots that fail the parameter tests. For example, at column index 1 with slot 1
            // skipped, offset is 1 at slot 2 and 2 == 1 + 1, giving Row 2. If no slot matches, Row
            // stays 0.
            if (this.m_AxisName.Length == 0)
            {
                int offset = 0;
                for (i = 1; i <= 6; i++)
                {
                    if (Machine.Param.AxisCorrespond[i - 1] == 0 ||
                        Machine.Param.AxisType[i - 1] != 0 ||
                        Machine.Param.AxisName[i - 1] > 10000)
                        offset++;
                    
                    if (i - 1 == this.PageColNo + offset)
                    {
                        Row = i - 1;
                        break;
                    }
                }
            }
            else
            {
                // With an axis prefix, the code finds that axis among the enabled, visible, linear
                // ones, moves focus to its one-based column and clears the prefix. An unknown name
                // returns without writing.
                Row = -1;
                int offset = 0;
                for (int i2 = 0; i2 < 6; i2++)
                {
                    if (Machine.Axis.isEnable(i2) && Machine.Axis.isVisible(i2) && Machine.Axis.isLinear(i2))
                    {
                        offset++;
                        if (Machine.Axis.GetName(i2) == this.m_AxisName)
                        {
                            Row = i2;
                            this.m_AxisName = "";
                            OCB_ToolTable.SetFocusTo("TableLathe.Inp_Field" + offset.ToString() + "[" + PageRowNo.ToString() + "]");
                            break;
                        }
                    }
                }

                if (Row == -1)
                {
                    this.m_AxisName = "";
                    return;
                }
            }

            tempLatheTool = Cnc.ToolTable.Lathe[ToolCursorNo];

            //update tool wear
            if ((int)TableType == (int)ToolSetType.Wear && InputValue.Length != 0)
            {
                // Wear is range-checked on the size of the change, not on the result. In absolute
                // mode, 0.05 over a stored 0.02 is a change of 0.03; in incremental mode the
                // input's size is used. Above the normalized WearCompMax nothing is stored, and in
                // either case the cell shows that rounded change.
                double newWear = 0;

                if (InputMode == 0)
                    newWear = Math.Abs(tempLatheTool.LengthWear[Row] - Convert.ToDouble(InputValue));
                else if (InputMode == 1)
                    newWear = Math.Abs(Convert.ToDouble(InputValue));

                MaxHigh = NormalizeValue(Machine.Param.WearCompMax);

                if (newWear > MaxHigh) ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                else
                {
                    if (InputMode == 1)
                        tempLatheTool.LengthWear[Row] = tempLatheTool.LengthWear[Row] + Convert.ToDouble(InputValue);
                    else if (InputMode == 0)
                        tempLatheTool.LengthWear[Row] = Convert.ToDouble(InputValue);

                    Cnc.ToolTable.Lathe.PutLatheTool(tempLatheTool, ToolCursorNo, Row, ToolCompenstation.WEARLEN);
                }

                newWear = Math.Round(newWear, m_FloatPoint);
                OCB_ToolTable.ComponentProperty[InputFieldName + ".Value"] = newWear.ToString();
            }

            //update tool length
            if (TableType == ToolSetType.Length)
            {
                // For length, the new geometry (stored plus input in incremental mode, the input
                // itself in absolute mode) must lie inside the unit-system limits, or the method
                // returns without writing. If the prefixed axis name contains X, Y, Z, B, C, U, V
                // or W, that axis's wear is zeroed along with the new geometry.
                double newLength = 0;

                if (InputMode == 1 && InputValue.Length != 0)
                {
                    newLength = tempLatheTool.LengthGeometry[Row] + Convert.ToDouble(InputValue);
                    if (CheckInputValueOverFlow(newLength))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                        return;
                    }

                    tempLatheTool.LengthGeometry[Row] = newLength;

                    if (axisName.IndexOf("X") > -1 || axisName.IndexOf("Y") > -1 || axisName.IndexOf("Z") > -1 || axisName.IndexOf("B") > -1 || axisName.IndexOf("C") > -1 || axisName.IndexOf("U") > -1 || axisName.IndexOf("V") > -1 || axisName.IndexOf("W") > -1)
                        tempLatheTool.LengthWear[Row] = 0;

                    Cnc.ToolTable.Lathe.PutLatheTool(tempLatheTool, ToolCursorNo, Row, ToolCompenstation.GEOMETLEN);
                }

                if (InputMode == 0 && InputValue.Length != 0)
                {
                    newLength = Convert.ToDouble(InputValue);
                    if (CheckInputValueOverFlow(newLength))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                        return;
                    }

                    tempLatheTool.LengthGeometry[Row] = newLength;
                    
                    if (axisName.IndexOf("X") > -1 || axisName.IndexOf("Y") > -1 || axisName.IndexOf("Z") > -1 || axisName.IndexOf("B") > -1 || axisName.IndexOf("C") > -1 || axisName.IndexOf("U") > -1 || axisName.IndexOf("V") > -1 || axisName.IndexOf("W") > -1)
                        tempLatheTool.LengthWear[Row] = 0;

                    Cnc.ToolTable.Lathe.PutLatheTool(tempLatheTool, ToolCursorNo, Row, ToolCompenstation.GEOMETLEN);
                }

                newLength = Math.Round(newLength, m_FloatPoint);
                OCB_ToolTable.ComponentProperty[InputFieldName + ".Value"] = newLength.ToString();
            }

            //update tool nose
            if (TableType == ToolSetType.Nose)
            {
                // Nose, incremental: the radius is added and checked against the input limits, and
                // radius wear has the increment's size checked against WearCompMax before it is
                // added.
                if (InputMode == 1 && InputValue.Length != 0)
                {
                    if (ToolFieldName == "Field1")      //Radius
                    {
                        double newRadius = tempLatheTool.RadiusGeometry + Convert.ToDouble(InputValue);

                        if (CheckInputValueOverFlow(newRadius))
                        {
                            ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                            return;
                        }

                        tempLatheTool.RadiusGeometry = newRadius;
                        Cnc.ToolTable.Lathe.PutLatheTool(tempLatheTool, ToolCursorNo, 0, ToolCompenstation.GEOMETRAD);

                        newRadius = Math.Round(newRadius, m_FloatPoint);
                        OCB_ToolTable.ComponentProperty[InputFieldName + ".Value"] = newRadius.ToString();
                    }

                    if (ToolFieldName == "Field2")      //Radius wear
                    {
                        double newRadiusWear = Math.Abs(Convert.ToDouble(InputValue));
                        MaxHigh = NormalizeValue(Machine.Param.WearCompMax);
                        if (newRadiusWear > MaxHigh)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                        }
                        else
                        {
                            tempLatheTool.RadiusWear = tempLatheTool.RadiusWear + Convert.ToDouble(InputValue);
                            Cnc.ToolTable.Lathe.PutLatheTool(tempLatheTool, ToolCursorNo, 0, ToolCompenstation.WEARRAD);

                            newRadiusWear = Math.Round(newRadiusWear, m_FloatPoint);
                            OCB_ToolTable.ComponentProperty[InputFieldName + ".Value"] = newRadiusWear.ToString();
                        }
                    }

                    // The direction must be a whole number from 0 to 9. Out-of-range or unparsable
                    // input keeps the old code, which is still written back and shown.
                    if (ToolFieldName == "Field3")      //Nose
                    {
                        try
                        {
                            short TemNum = Convert.ToInt16(InputValue);
                            if (TemNum >= 0 && TemNum <= 9)
                                tempLatheTool.ToolNose = TemNum;
                            else
                            {
                                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                            }
                        }catch{}

                        Cnc.ToolTable.Lathe.PutLatheTool(tempLatheTool, ToolCursorNo, 0, ToolCompenstation.TIPNO);
                        OCB_ToolTable.ComponentProperty[InputFieldName + ".Value"] = tempLatheTool.ToolNose.ToString();
                    }
                }

                if (InputMode == 0 && InputValue.Length != 0)
                {
                    // Nose, absolute: the radius is replaced after the limit check, and radius
                    // wear is range-checked on its distance from the stored wear before being
                    // replaced.
                    if (ToolFieldName == "Field1")   //Radius
                    {
                        double newRadius = Convert.ToDouble(InputValue);
                        if (CheckInputValueOverFlow(newRadius))
                        {
                            ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                            return;
                        }

                        tempLatheTool.RadiusGeometry = newRadius;
                        Cnc.ToolTable.Lathe.PutLatheTool(tempLatheTool, ToolCursorNo, 0, ToolCompenstation.GEOMETRAD);

                        newRadius = Math.Round(newRadius, m_FloatPoint);
                        OCB_ToolTable.ComponentProperty[InputFieldName + ".Value"] = newRadius.ToString();
                    }

                    if (ToolFieldName == "Field2")  //Radius Wear
                    {
                        double newRadiusWear = Math.Abs(tempLatheTool.RadiusWear - Convert.ToDouble(InputValue));
                        MaxHigh = NormalizeValue(Machine.Param.WearCompMax);

                        if (newRadiusWear > MaxHigh)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                        }
                        else
                        {
                            tempLatheTool.RadiusWear = Convert.ToDouble(InputValue);
                            Cnc.ToolTable.Lathe.PutLatheTool(tempLatheTool, ToolCursorNo, 0, ToolCompenstation.WEARRAD);

                            newRadiusWear = Math.Round(newRadiusWear, m_FloatPoint);
                            OCB_ToolTable.ComponentProperty[InputFieldName + ".Value"] = newRadiusWear.ToString();
                        }
                    }

                    // The direction cell is handled the same way in absolute mode as in
                    // incremental mode.
                    if (ToolFieldName == "Field3")  //Nose
                    {
                        try
                        {
                            short TemNum = Convert.ToInt16(InputValue);
                            if(TemNum >= 0 && TemNum <= 9)
                                    tempLatheTool.ToolNose = TemNum;
                            else
                            {
                               ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                            }


                        }catch{}

                        Cnc.ToolTable.Lathe.PutLatheTool(tempLatheTool, ToolCursorNo, 0, ToolCompenstation.TIPNO);
                        OCB_ToolTable.ComponentProperty[InputFieldName + ".Value"] = tempLatheTool.ToolNose.ToString();
                    }

                }
            }
        }
           
        /// <summary>
        /// Fills one page of rows 1 to ToolsPerPage with tools PageNo * ToolsPerPage + row, so page
        /// 0 at 12 per page holds tools 1 to 12. Nose rows fill three fixed columns; wear and
        /// length rows fill one column per enabled, visible, linear axis in slot order, matching
        /// ChangeToolTable's headers. Any exception is shown in a message box.
        /// </summary>
        private void UpdateToolLatheData(int PageNo)
        {
            int ShowNo = 0;
            int AxisNo = 0;
            int ToolNum = 0;
            int TNo = 0;
            double MaxHigh;

            TLatheTool tempLatheTool = null;

            try
            {
                // This call also refreshes m_FloatPoint before the hints use it. For example,
                // WearCompMax 500 at precision 2 in SI units gives 0.5, shown as "INC:+/-0.500".
                MaxHigh = NormalizeValue(Machine.Param.WearCompMax);

                for (ShowNo = 1; ShowNo <= this.ToolsPerPage; ShowNo++)
                {			
                    TNo = PageNo * ToolsPerPage + ShowNo;
                    OCB_ToolTable.ComponentProperty["TableLathe.lbl_ToolNo[" + ShowNo.ToString() + "].Caption"] = TNo.ToString();
                    tempLatheTool = (TLatheTool)Cnc.ToolTable.Lathe[TNo];

                    if (TableType == ToolSetType.Nose)
                    {
                        OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field1[" + ShowNo.ToString() + "].Value"] = tempLatheTool.RadiusGeometry.ToString();
                        OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field1[" + ShowNo.ToString() + "].HintLabel"] = "";
                        OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field2[" + ShowNo.ToString() + "].Value"] = tempLatheTool.RadiusWear.ToString();
                        OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field2[" + ShowNo.ToString() + "].HintLabel"] = "";
                        OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field2[" + ShowNo.ToString() + "].HintLabel"] = "INC:+/-" + MaxHigh.ToString("F" + m_FloatPoint.ToString());
                        OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field3[" + ShowNo.ToString() + "].Value"] = tempLatheTool.ToolNose.ToString();
                        OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field3[" + ShowNo.ToString() + "].HintLabel"] = "0~9";
                        continue;
                    }

                    AxisNo = 1;
                    for (ToolNum = 1; ToolNum <= 6; ToolNum++)
                    {
                        if (Machine.Axis.isEnable(ToolNum - 1) && (Machine.Axis.isVisible(ToolNum - 1)) && (Machine.Axis.isLinear(ToolNum - 1)))
                        {
                            switch (TableType)
                            {
                                case ToolSetType.Wear:
                                    OCB_ToolTable.ComponentValue["TableLathe.Inp_Field" + AxisNo + "[" + ShowNo + "]"] = tempLatheTool.LengthWear[ToolNum - 1];
                                    OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field" + AxisNo + "[" + ShowNo + "].HintLabel"] = "";
                                    OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field" + AxisNo + "[" + ShowNo + "].HintLabel"] = "INC:+/-" + MaxHigh.ToString("F" + m_FloatPoint.ToString());
                                    break;

                                case ToolSetType.Length:
                                    OCB_ToolTable.ComponentValue["TableLathe.Inp_Field" + AxisNo + "[" + ShowNo + "]"] = tempLatheTool.LengthGeometry[ToolNum - 1];
                                    OCB_ToolTable.ComponentProperty["TableLathe.Inp_Field" + AxisNo + "[" + ShowNo + "].HintLabel"] = "";
                                    break;
                            }

                            AxisNo++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the value lies outside the input limits of the active unit system,
        /// metric or inch.
        /// </summary>
        private bool CheckInputValueOverFlow(Double Value)
        {
            if (Machine.State.isSI_Unit)
            {
                if (Value > Machine.Limit.InputMaxValue || Value < Machine.Limit.InputMinValue)
                    return true;
            }
            else
            {
                if (Value > Machine.Limit.InputInchMaxValue || Value < Machine.Limit.InputInchMinValue)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Scales an integer in control units to display units by control precision: 1 divides by
        /// 100 with 2 places, 2 by 1000 with 3, and 3 by 10000 with 4. Outside SI units it divides
        /// by another 10 and adds a place, so 1500 at precision 2 in inch gives 0.15 with 4 places.
        /// Other precision values leave the value unscaled.
        /// </summary>
        private double NormalizeValue(double Value)
        {
            switch (Machine.Param.CtrlPrecision)
            {
                case 1:	//小數點後兩位
                    this.m_FloatPoint = 2;
                    Value = Value / 100;
                    break;
                case 2:	//小數點後三位
                    this.m_FloatPoint = 3;
                    Value = Value / 1000;
                    break;
                case 3:	//小數點後四位
                    this.m_FloatPoint = 4;
                    Value = Value / 10000;
                    break;
            }

            if (!Machine.State.isSI_Unit)
            {
                this.m_FloatPoint++;
                Value = Value / 10;
            }

            return Value;
        }

    }
}
