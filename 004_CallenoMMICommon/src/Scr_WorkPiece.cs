/*
 * Shows the workpiece coordinate frames in a browser control and lets the operator edit them. Each
 * page holds two tables of rows, and each table column shows one axis. On_Load reads row and page
 * sizes from XML, SelectionAxis decides which axis goes in each column, and UpdateLayout then
 * hides unused cells. UpdateWorkPieceData fills names and values, both on show and on every 300 ms
 * timer tick. Edits arrive through the browser's edit request, the popup input screen or the latch
 * actions; each one resolves the focused row to either a Cnc.WorkpieceFrame slot or the
 * system-variable block starting at 1881, then writes the whole frame back.
 */
using System;
using Calleno.OpenCNC;
using System.Windows.Forms;
using System.Drawing;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen state is shared by all handlers: PageNo and PieceNo pick the row, CoordPageNo picks
    /// the five-axis column window, and AxisNumberNow is the controller axis of the focused cell.
    /// </summary>
    public class Scr_WorkPiece : ScreenBase
    {
        /// <summary>
        /// Number of axis columns per table row; one coordinate page spans slots CoordPageNo*5+1
        /// through CoordPageNo*5+5.
        /// </summary>
        private const int MaxCoordCount = 5;
        /// <summary>
        /// Selects the branch in sncLatchMachCord; the latch action handlers also set 2, 9 and 10.
        /// </summary>
        private int SettingType = 1;           // 0:校正机械坐标 1:校正相对坐标
        /// <summary>
        /// Recomputed by SelectionAxis from the number of visible axes, and used as the wrap limit
        /// when cycling CoordPageNo.
        /// </summary>
        private int CoordPageNumber = 4;        // 固定每页5组坐标, 总组数1~4 依机床规格而定

        #region MPG SHIFT CONSTANT
        /// <summary>
        /// 外部偏移所在的页数
        /// </summary>
        private const int MPGShiftPageNo = 0;
        /// <summary>
        /// 外部偏移在工件坐标系中的第几个
        /// </summary>
        private const int MPGShiftWorkPieceNo = 3;//计算就是所在的第几行
        #endregion

        //分页后共32个工件坐标系，每页6(0~5)个，共6页(0~5)
        int MaxWorkPieceNum = Machine.CncWorkPieceNum;
        /// <summary>
        /// Rows per table; a page shows this many rows in TableTop and the same number again in
        /// TableBottom.
        /// </summary>
        private int WorkPieceLineCount = 3;           // 每页的笔数 
        /// <summary>
        /// Rows per page (top plus bottom), set in On_Load as twice WorkPieceLineCount.
        /// </summary>
        int WorkPiecePageCount;
        /// <summary>
        /// Page count, ceiling of MaxWorkPieceNum / WorkPiecePageCount; PageUp and PageDown wrap at
        /// it.
        /// </summary>
        int WorkPiecePage;

        OBControl.OB_Extension OCB_WorkPiece;

        /// <summary>
        /// Column slot to axis name; visible axes fill the low slots in controller order, hidden
        /// ones follow them.
        /// </summary>
        private String[] AxisNameWorkpiece = new String[16];
        /// <summary>
        /// Column slot to controller axis index, used to index TWorkpieceFrame.Origin.
        /// </summary>
        private int[] AxisNumberWorkpiece = new int[16];
        /// <summary>
        /// True for slots whose cells are hidden; SelectionAxis starts every slot at true.
        /// </summary>
        private bool[] bHiddenAxis = new bool[16];

        //每组坐标系5个轴, 1~X1, Y1, Z1, 2~X2, Y2, Z2, 依此类推 
        //32组坐标系          1 2 3 .............         32  
        //1~5轴   6~10轴    11~15轴    16~20轴    21~25轴    26~30轴     31~32轴         
        int CoordPageNo = 0;   //0 1 
        /// <summary>
        /// Current row page; row index = PageNo * WorkPiecePageCount + PieceNo.
        /// </summary>
        int PageNo = 0;   //0 1 2 3 4 5
        /// <summary>
        /// Row number within the page parsed from the focused field name; top rows come first,
        /// bottom rows follow.
        /// </summary>
        int PieceNo = 0;  //0 1 2
        /// <summary>
        /// One-based column slot including the coordinate page offset, so
        /// AxisNumberWorkpiece[AxisNo - 1] gives the axis.
        /// </summary>
        int AxisNo = 0; //0 1 2 3 4 

        /// <summary>
        /// Periodic refresh of the displayed values; enabled only while the screen is shown.
        /// </summary>
        Timer tmr_300ms;
        /// <summary>
        /// Name of the focused input component; writes to the cell use it with ".Value" appended.
        /// </summary>
        String InputFieldName;
        /// <summary>
        /// Controller axis index that every single-axis edit and latch writes to.
        /// </summary>
        int AxisNumberNow = 0;
        
        public Scr_WorkPiece()      
        {
            // Action names are registered here in the constructor, before the browser control
            // exists.
            CreateScreen();
            PreLoad();
        }

        public override void InitComponent()
        {
            // The browser, timer and event wiring are created only once; On_Load needs
            // OCB_WorkPiece to exist.
            if (!isLoaded)
            {
                OCB_WorkPiece = new OBControl.OB_Extension();
                tmr_300ms = new Timer();
                AddBrowserControlIntoScreen(OCB_WorkPiece);
                OCB_WorkPiece.HStretch = ReLayout.HStretch;
                OCB_WorkPiece.VStretch = ReLayout.VStretch;
                OCB_WorkPiece.Location = new Point(0, 0);
                OCB_WorkPiece.Size = new Size(Width, Height);
                // Edit requests from the browser lead to OCB_WorkPiece_OnRequestEdit, which writes
                // the typed value into the current frame.
                OCB_WorkPiece.OnRequestEdit += new OpenCNC.Forms.OCBrowser.RequestEditEventHandler(OCB_WorkPiece_OnRequestEdit);
                // Focus changes update PieceNo, AxisNo and AxisNumberNow, which every later write
                // depends on.
                OCB_WorkPiece.OnFocusChanged += new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventHandler(OCB_WorkPiece_OnFocusChanged);
                // Refresh stays off until On_Show turns it on.
                OCB_WorkPiece.RefreshEnabled = false;
                OCB_WorkPiece.BringToFront();
                tmr_300ms.Interval = 300;
                // The timer is created disabled and only runs between On_Show and On_Hide.
                tmr_300ms.Enabled = false;
                tmr_300ms.Tick += new EventHandler(tmr_300ms_Tick);
                On_Load(this, null);
            }
        }

        public override void SetChildFocus()
        {
            OCB_WorkPiece.Focus();
        }

        /// <summary>
        /// Copies both position and size from the given panel.
        /// </summary>
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
        }

        /// <summary>
        /// Takes only the panel's size and places this screen at the relayouted origin.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }

        public override void ReadInputLine(string Value)
        {
            InputLineValue = Value;
            try
            {
                Convert.ToDouble(InputLineValue);
            }
            catch
            {
                InputLineValue = "";
            }
        }

        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            // KeyData is compared here, so F9 with a modifier does not open help; the paging
            // checks use KeyCode and ignore modifiers.
            if (e.KeyData == Keys.F9)
            {
                RaiseShowHelp(this, new CncHelpEventArgs("HelpWorkPiece.htm", ""));
            }
            if (e.KeyCode == Keys.PageDown)
            {
                // Wraps forward: with 6 pages, PageDown on page 5 goes back to page 0.
                PageNo++;
                if (PageNo >= WorkPiecePage)
                {
                    PageNo = 0;
                }
                // Visibility must be redone before the data refresh because rows past
                // MaxWorkPieceNum differ per page.
                UpdateLayout();
                UpdateWorkPieceData(PageNo);
            }
            if (e.KeyCode == Keys.PageUp)
            {
                // Wraps backward: PageUp on page 0 goes to WorkPiecePage - 1.
                PageNo--;
                if (PageNo < 0)
                {
                    PageNo = WorkPiecePage - 1;
                }
                UpdateLayout();
                UpdateWorkPieceData(PageNo);
            }
        }

        #region 生成出界面

        void CreateScreen()
        {
            // Setting ClientSize here already raises OnResize while OCB_WorkPiece is still null.
            this.ClientSize = ReLayout.Size(724, 410);
            this.ScreenName = "Scr_WorkPiece";
            // Maps the string actions of the menu system to handlers; the latch handlers set
            // SettingType before asking for confirmation.
            AddAction("ShowMenuWorkPieceCord", new DoActionHandler(SwitchWorkpieceScreen));
            AddAction("ShowMenuWorkPieceCordWithoutFenu", new DoActionHandler(ShowMenuWorkPieceCordWithoutFenu));
            AddAction("LatchMachCordCheck", new DoActionHandler(LatchMachCordCheck));
            AddAction("LatchRelCordCheck", new DoActionHandler(LatchRelCordCheck));
            AddAction("LatchAuxCordCheck", new DoActionHandler(LatchAuxCordCheck));
            AddAction("CoordIncInputCheck", new DoActionHandler(CoordIncInputCheck));
            AddAction("MachCoordTeachCheck", new DoActionHandler(MachCoordTeachCheck));
            AddAction("DoSwitchNextWorkpiecePage", new DoActionHandler(DoSwitchNextWorkpiecePage));
            AddAction("ClearCurrentWorkPieceTable", new DoActionHandler(ClearCurrentWorkPieceTable));
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle ClientRect = GetClientRect();
            // The null check covers resizes that happen before InitComponent has created the
            // browser.
            if (OCB_WorkPiece != null)
            {
                OCB_WorkPiece.Location = new Point(ClientRect.X, ClientRect.Y);
                OCB_WorkPiece.Size = new Size(ClientRect.Width, ClientRect.Height);
            }
            base.OnResize(e);
        }

        private void SwitchWorkpieceScreen(object sender, EventArgs e)
        {
            this.RaiseSwitchScreen(this, false);
        }

        private void ShowMenuWorkPieceCordWithoutFenu(object sender, EventArgs e)
        {
            this.RaiseSwitchScreen(this, false);
            // Switches the screen, then changes the function key bar according to the workpiece
            // offset type.
            CustomApi.ChangeFenuDependOnType("Offset", (int)LatheSelection.Workpiece);
        }


        private void LatchMachCordCheck(object sender, EventArgs e)
        {
            // Mode 0 latches the mechanical position of the focused axis into the focused frame,
            // if the operator confirms.
            SettingType = 0;
            ShowMessage(ResMap.Lookup("MMI::Machine::SetMachCoord"), ResMap.Lookup("MMI::Machine::Title"));
        }

        private void LatchRelCordCheck(object sender, EventArgs e)
        {
            // Mode 1 latches the relative position.
            SettingType = 1;
            ShowMessage(ResMap.Lookup("MMI::Machine::SetRelCoord"), ResMap.Lookup("MMI::Machine::Title"));
        }

        private void LatchAuxCordCheck(object sender, EventArgs e)
        {
            // Mode 2 latches a handwheel-derived value, and only for axis indices 0 to 2.
            SettingType = 2;
            ShowMessage(ResMap.Lookup("MMI::Machine::SetAuxCoord"), ResMap.Lookup("MMI::Machine::Title"));
        }

        private void CoordIncInputCheck(object sender, EventArgs e)
        {
            // Mode 9 adds the input line value to the current origin.
            SettingType = 9;
            ShowMessage(ResMap.Lookup("MMI::Machine::CoordIncInput"), ResMap.Lookup("MMI::Machine::Title"));
        }

        private void MachCoordTeachCheck(object sender, EventArgs e)
        {
            // Mode 10 sets the origin to the mechanical position plus the input line value.
            SettingType = 10;
            ShowMessage(ResMap.Lookup("MMI::Machine::MachCoordTeach"), ResMap.Lookup("MMI::Machine::Title"));
        }

      
        /// <summary>
        /// Advances the five-axis column window and reselects the same cell so the axis selection
        /// follows the new columns.
        /// </summary>
        private void DoSwitchNextWorkpiecePage(object sender, EventArgs e)
        {
            // Kept from before the page switch, so the same cell name can be refocused afterwards.
            String TempInputFieldName = InputFieldName;
            OCB_WorkPiece.CoordBoxPageDown();
            // Cycles through 0 to CoordPageNumber - 1; with 7 visible axes CoordPageNumber is 2,
            // so the window moves to slots 6 to 10 and then back to 1 to 5.
            CoordPageNo++;
            if (CoordPageNo >= CoordPageNumber)
            {
                CoordPageNo = 0;
            }
            UpdateLayout();
            UpdateWorkPieceData(PageNo);
            // The focus handler is called directly to recompute AxisNo and AxisNumberNow with the
            // new CoordPageNo; otherwise edits would still target the previous window's axis.
            OCB_WorkPiece_OnFocusChanged(this, new OCBrowser.BrowserEventArgs(TempInputFieldName, OCB_WorkPiece.PageName));
            OCB_WorkPiece.SetFocusTo(TempInputFieldName);
        }

        #endregion

        #region Link to OCB

        public void PutHint(object sender, HintEventArgs e)
        {
            RaisePutHint(this, e);
        }

        private void FenuLinkChange(object sender, HintEventArgs e)
        {
            RaiseChangeFenu(this, e);
        }

        #endregion

        #region Set Coord

        /// <summary>
        /// Confirmation gate for the latch modes: it rejects the MPG shift row and frames that
        /// isWritableWorkPiece refuses, and otherwise runs sncLatchMachCord with the current
        /// SettingType on Yes.
        /// </summary>
        private void ShowMessage(string Prompt, string Title)
        {
            int index = 0;
            int offset = 0;
            GetCurWorkPieceIndexAndOffset(ref index, ref offset);
            // On page 0 with MPG shift enabled, row 3 is the MPG shift row, which is refused here
            // with its own message; latching never reaches it from here.
            if (index == MPGShiftWorkPieceNo && Machine.MPGShiftUsable)
            {    //External shift Offset
                MMICommon.ShowMessageBox.Show(ResMap.Lookup("MMI::Machine::MPGTeachMsg"),
                                             ResMap.Lookup("MMI::Machine::Title"),
                                             MMI_MessageBox.InputButton.OK);
                OCB_WorkPiece.Focus();
                return;
            }
            // While busy, a latch is allowed only in the states isWritableWorkPiece accepts.
            if (!isWritableWorkPiece(index))
            {      //Decide if it can SetCoord by this WorkpieceIndex
                ShowMessageBox.Show(ResMap.Lookup("MMI::Machine::SetInhibit"),
                                         ResMap.Lookup("MMI::Machine::Title"));
                OCB_WorkPiece.Focus();
                return;
            }
            DialogResult result = ShowMessageBox.Show(Prompt, Title, MMI_MessageBox.InputButton.YesNo);
            if (result == DialogResult.Yes)
            {
                // Only a Yes answer writes anything; focus goes back to the browser on every path.
                sncLatchMachCord(SettingType);
            }
            OCB_WorkPiece.Focus();
        }

        #endregion

        #region Event & Func

        /// <summary>
        /// Parses a field name such as "Inp_Axis_4[2]" into PieceNo = 4 and column 2; with
        /// CoordPageNo = 1, AxisNo = 2 + 5 = 7 and AxisNumberNow = AxisNumberWorkpiece[6].
        /// </summary>
        void OCB_WorkPiece_OnFocusChanged(object sender, OpenCNC.Forms.OCBrowser.BrowserEventArgs e)
        {
            try
            {
                // Stored before parsing, so it follows focus even when the name does not parse.
                InputFieldName = e.ComponentName;
                string FieldName = e.ComponentName;

                string strPieceIndex, strAxisIndex;
                int pieceIndex, pieceLength;
                int AxisIndex, AxisLenght;
                // The text between "Inp_Axis_" and "[" is the row, and the text between "[" and
                // "]" is the one-based column.
                pieceIndex = FieldName.IndexOf("Inp_Axis_");
                pieceLength = "Inp_Axis_".Length;
                AxisIndex = FieldName.IndexOf("[");
                AxisLenght = FieldName.IndexOf("]");
                strPieceIndex = FieldName.Substring(pieceIndex + pieceLength, AxisIndex - pieceIndex - pieceLength);
                strAxisIndex = FieldName.Substring(AxisIndex + 1, AxisLenght - AxisIndex - 1);
                PieceNo = Utility.FastIntParse(strPieceIndex);
                // Adds the coordinate page offset so AxisNo indexes the full slot list rather than
                // the visible window.
                AxisNo = Utility.FastIntParse(strAxisIndex) + (CoordPageNo * MaxCoordCount);
                // Any exception while parsing is swallowed by the empty catch, and assignments
                // after the failing step keep their earlier values.
                AxisNumberNow = AxisNumberWorkpiece[AxisNo - 1];
            }
            catch
            {
            }
        }
  
        /// <summary>
        /// Builds the slot-to-axis tables: visible machine axes first, then hidden ones, and sets
        /// CoordPageNumber from the visible count alone.
        /// </summary>
        private void SelectionAxis()
        {
            // Clears every slot to hidden with no name before refilling, so slots not reached stay
            // hidden.
            for (int i = 0; i < 16; i++)
            {
                AxisNameWorkpiece[i] = "";
                bHiddenAxis[i] = true;
            }

            String AxisName = "";

            int j = 0;
            int hidAxisCount = 0;
            String[] HiddenAxisName = new String[16];
            int[] HiddenAxisNumber = new Int32[16];
            for (int i = 0; i < 16; i++)
            {
                bool bIsHiddenAxis = false;
                // Entries with AxisCorrespond of 0 or below are skipped entirely and get no slot.
                if (Machine.Param.AxisCorrespond[i] > 0)
                {
                    int AxisProperty = Machine.Param.AxisName[i];
                    // A property in 10100..10999 marks a hidden axis; subtracting 10000 puts it
                    // into the 100..999 range tested next, e.g. 10205 becomes 205.
                    if (AxisProperty >= 10100 && AxisProperty <= 10999)
                    {
                        bIsHiddenAxis = true;
                        AxisProperty = AxisProperty - 10000;
                    }
                    // Only properties in 100..999 after that adjustment get a slot; any other
                    // value is ignored.
                    if (AxisProperty >= 100 && AxisProperty <= 999) //Machine Axis
                    {
                        AxisName = Machine.Axis.GetName(i);
                        // Hidden axes are held back in temporary arrays so that they follow all
                        // visible axes in the slot order.
                        if (bIsHiddenAxis == true)
                        {
                            HiddenAxisName[hidAxisCount] = AxisName;
                            HiddenAxisNumber[hidAxisCount] = i;
                            hidAxisCount = hidAxisCount + 1;
                        }
                        else
                        {
                            bHiddenAxis[j] = false;
                            AxisNameWorkpiece[j] = AxisName;
                            AxisNumberWorkpiece[j] = i;
                            j = j + 1;
                        }
                    }
                }
            }


            // Integer division gives pages of five, e.g. 7 visible axes give (6 / 5) + 1 = 2 and 5
            // give 1; with none, -1 / 5 truncates to 0, giving 1.
            CoordPageNumber = ((j - 1) / MaxCoordCount) + 1;
            // Hidden axes take the slots after the visible ones and stay flagged hidden, so
            // UpdateLayout never shows them.
            for(int x=0; x< hidAxisCount; x++)
            {
                bHiddenAxis[j] = true;
                AxisNameWorkpiece[j] = HiddenAxisName[x];
                AxisNumberWorkpiece[j] = HiddenAxisNumber[x];
                j = j + 1;
            }
        }

        /// <summary>
        /// Sets cell visibility for the current CoordPageNo window, then hides whole rows whose
        /// index lies past MaxWorkPieceNum on the current PageNo.
        /// </summary>
        private void UpdateLayout()
        {
            int i;
            int j;
            int mpgshift;
            // Each pass handles top row RowCount and its bottom partner RowCount +
            // WorkPieceLineCount, matching the component names used elsewhere.
            for (int RowCount = 0; RowCount < WorkPieceLineCount; RowCount++)
            {
                mpgshift = 0;
                String TempIndex1 = RowCount.ToString();
                // ColumnCount is the one-based slot, e.g. 6 to 10 when CoordPageNo is 1; PurCount
                // is the visible cell number 1 to 5.
                for (int ColumnCount = (CoordPageNo * 5) + 1; ColumnCount <= ((CoordPageNo * 5) + 5); ColumnCount++)
                {
                    int PurCount = ColumnCount - (CoordPageNo * 5);
                    String TempIndex2 = PurCount.ToString();
                    // Slots past 16 have no axis and are always hidden, e.g. slots 17 to 20 on the
                    // fourth coordinate page.
                    if (ColumnCount <= 16)
                    {
                        if (bHiddenAxis[ColumnCount - 1] == false)
                        {
                            OCB_WorkPiece.ComponentProperty["TableTop.lbl_Axis_" + TempIndex1 + "[" + TempIndex2 + "].Visible"] = "true";
                            OCB_WorkPiece.ComponentProperty["TableTop.Inp_Axis_" + TempIndex1 + "[" + TempIndex2 + "].Visible"] = "true";
                        }
                        else
                        {
                            OCB_WorkPiece.ComponentProperty["TableTop.lbl_Axis_" + TempIndex1 + "[" + TempIndex2 + "].Visible"] = "false";
                            OCB_WorkPiece.ComponentProperty["TableTop.Inp_Axis_" + TempIndex1 + "[" + TempIndex2 + "].Visible"] = "false";
                        }
                    }
                    else
                    {
                        OCB_WorkPiece.ComponentProperty["TableTop.lbl_Axis_" + TempIndex1 + "[" + TempIndex2 + "].Visible"] = "false";
                        OCB_WorkPiece.ComponentProperty["TableTop.Inp_Axis_" + TempIndex1 + "[" + TempIndex2 + "].Visible"] = "false";
                    }
                }

                // Bottom rows are numbered after the top rows, e.g. 3 to 5 when WorkPieceLineCount
                // is 3.
                i = RowCount + WorkPieceLineCount;
                String TempIndex1_1 = i.ToString();
                for (int ColumnCount = (CoordPageNo * 5) + 1; ColumnCount <= ((CoordPageNo * 5) + 5); ColumnCount++)
                {
                    int PurCount = ColumnCount - (CoordPageNo * 5);
                    String TempIndex2 = PurCount.ToString();
                    if (ColumnCount <= 16)
                    {
                        if (bHiddenAxis[ColumnCount - 1] == false)
                        {
                            OCB_WorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + TempIndex1_1 + "[" + TempIndex2 + "].Visible"] = "true";
                            OCB_WorkPiece.ComponentProperty["TableBottom.Inp_Axis_" + TempIndex1_1 + "[" + TempIndex2 + "].Visible"] = "true";
                        }
                        else
                        {
                            OCB_WorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + TempIndex1_1 + "[" + TempIndex2 + "].Visible"] = "false";
                            OCB_WorkPiece.ComponentProperty["TableBottom.Inp_Axis_" + TempIndex1_1 + "[" + TempIndex2 + "].Visible"] = "false";
                        }
                    }
                    else
                    {
                        OCB_WorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + TempIndex1_1 + "[" + TempIndex2 + "].Visible"] = "false";
                        OCB_WorkPiece.ComponentProperty["TableBottom.Inp_Axis_" + TempIndex1_1 + "[" + TempIndex2 + "].Visible"] = "false";
                    }
                }

                // With MPG shift enabled, row indices above 2 carry one extra row, so the limit is
                // compared after subtracting it.
                j = (PageNo * WorkPiecePageCount) + RowCount;
                // The shift computed from the top row's index is also applied to the bottom row
                // below.
                if ((j > 2) && (Machine.MPGShiftUsable)) { mpgshift = 1; }

                // Example with 32 frames and 6 rows per page, MPG shift enabled, page 5: top rows
                // 30 to 32 give 29 to 31 and stay visible; bottom rows 33 to 35 give 32 to 34, so
                // 34 and 35 are hidden.
                if ((j - mpgshift) > MaxWorkPieceNum)
                {
                    for (int ColumnCount = (CoordPageNo * 5) + 1; ColumnCount <= ((CoordPageNo * 5) + 5); ColumnCount++)
                    {
                        String TempIndex2 = (ColumnCount - (CoordPageNo * 5)).ToString();
                        OCB_WorkPiece.ComponentProperty["TableTop.lbl_Axis_" + TempIndex1 + "[" + TempIndex2 + "].Visible"] = "false";
                        OCB_WorkPiece.ComponentProperty["TableTop.Inp_Axis_" + TempIndex1 + "[" + TempIndex2 + "].Visible"] = "false";
                    }
                }
                // Repeats the overflow hiding for the paired bottom row, which sits
                // WorkPieceLineCount rows later.
                i = RowCount + WorkPieceLineCount;
                String TempIndex1_2 = i.ToString();
                j = (PageNo * WorkPiecePageCount) + i;
                if ((j - mpgshift) > MaxWorkPieceNum)
                {
                    for (int ColumnCount = (CoordPageNo * 5) + 1; ColumnCount <= ((CoordPageNo * 5) + 5); ColumnCount++)
                    {
                        String TempIndex2 = (ColumnCount - (CoordPageNo * 5)).ToString();
                        OCB_WorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + TempIndex1_2 + "[" + TempIndex2 + "].Visible"] = "false";
                        OCB_WorkPiece.ComponentProperty["TableBottom.Inp_Axis_" + TempIndex1_2 + "[" + TempIndex2 + "].Visible"] = "false";
                    }
                }
            }
        }

        //update Name and Data in each Workpiece
        private void UpdateWorkPieceData(int PageNo)
        {
            // Holds the controller axis index used to read the origin of the current column.
            int SelectFrame = 0;
            int ColumnCount;

            string WorkPieceName = "";
            // Each row gets a frame number counted from 53, a display name, and either its values
            // or a blank title when it lies past MaxWorkPieceNum.
            for (int RowCount = 0; RowCount < WorkPiecePageCount; RowCount++)
            {
                int mpgshift = 0;
                string TempIndex1 = RowCount.ToString();
                // Row 0 of page 0 is 53; e.g. page 1 with 6 rows per page makes row 2 frame 61.
                int FrameIndex = (53 + PageNo * WorkPiecePageCount) + RowCount;//FrameIndex值从实际G54开始
                // Frame 53 gets the external-shift caption and shows Cnc.WorkpieceFrame[0].
                if (FrameIndex == 53)////如果是53
                {
                    WorkPieceName = ResMap.Lookup("MMI::Machine::ExternalShift");//G53
                }
                else if (FrameIndex == 56 && Machine.MPGShiftUsable)//如果是56，则为MPG偏置
                {
                    WorkPieceName = ResMap.Lookup("MMI::Machine::MPGShift");
                }
                // With MPG shift enabled, frame 56 is the inserted MPG shift row, so rows after it
                // map one entry lower.
                if (FrameIndex > 55 && Machine.MPGShiftUsable) { mpgshift = 1; }

                int temp;
                // Example: frame 57 with MPG shift enabled gives temp = 3.
                temp = FrameIndex - 53 - mpgshift;
                // A resource text for G54P<temp> takes priority over every name built below,
                // including the external-shift and MPG names set above.
                if (ResMap.Lookup("MMI::Machine::G54P" + temp.ToString()) == null)   //补充非常规坐标的名称
                {
                    // Frames 54 and 55 become e.g. "G54P1(G54)".
                    if (FrameIndex >= 54 && FrameIndex <= 55)  //if its G54~G55
                    {
                        WorkPieceName = "G54P" + temp.ToString() + "(G" + FrameIndex.ToString() + ")";//G54-G55
                    }

                    // With MPG shift enabled, frame 57 gives "G54P3(G56)"; without it, frame 56
                    // gives "G54P3(G56)".
                    if (FrameIndex >= 56 + mpgshift && FrameIndex <= 59 + mpgshift) //if its G56(56+mpgshift)
                    {
                        WorkPieceName = "G54P" + temp.ToString() + "(G" + (FrameIndex - mpgshift).ToString() + ")";//G56-G59
                    }
                    // G59.x names: frame 61 with MPG shift enabled gives num 1 and "G54P7(G59.1)".
                    if (FrameIndex >= 60 + mpgshift && FrameIndex <= 68 + mpgshift) //if its G59.1 ~ 68.8(62页时是68.8,正常情况是68.1~68.8)
                    {
                        int  num = FrameIndex - 59 - mpgshift;
                        WorkPieceName = "G54P" + temp.ToString() + "(G59." + num.ToString() + ")";
                    }
                    // WorkPieceName is declared outside the loop, so a row that matches no range
                    // keeps the preceding row's text.
                    if (FrameIndex >= 69 + mpgshift && FrameIndex <= 153 + mpgshift)//明细表中的坐标名称
                    {
                        WorkPieceName = "G54P" + temp.ToString();
                    }
                }
                else
                {
                    WorkPieceName = ResMap.Lookup("MMI::Machine::G54P" + temp.ToString());
                }

                OCB_WorkPiece.ComponentProperty["lbl_Title_" + TempIndex1 + ".Caption"] = WorkPieceName;
                // The title is blanked for rows past the frame count, and their values are left
                // untouched; UpdateLayout has already hidden those cells.
                if ((PageNo * WorkPiecePageCount + RowCount - mpgshift) > MaxWorkPieceNum)
                {
                    OCB_WorkPiece.ComponentProperty["lbl_Title_" + TempIndex1 + ".Caption"] = "";
                }
                else
                {
                    TWorkpieceFrame curWorkpieceFrame;
                    if (FrameIndex == 53)
                    {
                        // Frame 53 reads slot 0 of the CNC frame table.
                        curWorkpieceFrame = Cnc.WorkpieceFrame[0];//1轴：机械坐标  n轴：G54
                    }
                    else if (FrameIndex == 56 && Machine.MPGShiftUsable)//缩放坐标系，直接用里面的值就是MPG偏置
                    {
                        // The MPG row is assembled from 16 system variables starting at 1881; axes
                        // not in group 1 are shown as 0.
                        curWorkpieceFrame = new TWorkpieceFrame();
                        object[] temp_doubles = Calleno.OpenCNC.Cnc.SystemVar.Dump(1, 1881, 16);
                        for (int i = 0; i < 16; i++)
                        {
                            if (Machine.Param.AxesGroupOfAxis[i] == 1)
                            {
                                curWorkpieceFrame.Origin[i] = Convert.ToDouble(temp_doubles[i]);
                            }
                            else { curWorkpieceFrame.Origin[i] = 0; }
                        }
                    }
                    else
                    {
                        // Other rows read entry index - mpgshift, e.g. frame 57 (index 4) reads
                        // Cnc.WorkpieceFrame[3].
                        curWorkpieceFrame = Cnc.WorkpieceFrame[(PageNo * WorkPiecePageCount + RowCount)-mpgshift];  
                    }

                    // The row number picks the table; bottom rows keep their own row number in the
                    // component name.
                    if (RowCount < WorkPieceLineCount)
                    {
                        for (ColumnCount = (CoordPageNo * 5) + 1; ColumnCount <= ((CoordPageNo * 5) + 5); ColumnCount++) //set Table Top
                        {
                            String TempIndex2 = (ColumnCount - (CoordPageNo * 5)).ToString();
                            // Slots beyond 16 have no axis and are skipped.
                            if (ColumnCount <= 16) //16 = MaxAxisNumber
                            {
                                // Hidden slots are not written; only visible ones get a caption
                                // and a value formatted to five decimals.
                                if (bHiddenAxis[ColumnCount - 1] == false)
                                {
                                    OCB_WorkPiece.ComponentProperty["TableTop.lbl_Axis_" +
                                                                           TempIndex1 + "[" + TempIndex2 + "].Caption"] = AxisNameWorkpiece[ColumnCount - 1].ToString();
                                    // The slot's controller axis selects which Origin entry
                                    // appears in this column.
                                    SelectFrame = AxisNumberWorkpiece[ColumnCount - 1];
                                    OCB_WorkPiece.ComponentProperty["TableTop.Inp_Axis_" +
                                                                            TempIndex1 + "[" + TempIndex2 + "].Value"] = curWorkpieceFrame.Origin[SelectFrame].ToString("0.00000");
                                }
                            }
                        }
                    }
                    else
                    {
                        for (ColumnCount = (CoordPageNo * 5) + 1; ColumnCount <= ((CoordPageNo * 5) + 5); ColumnCount++) //set Table Bottom
                        {
                            String TempIndex2 = (ColumnCount - (CoordPageNo * 5)).ToString();
                            if (ColumnCount <= 16)
                            {
                                if (bHiddenAxis[ColumnCount - 1] == false)
                                {
                                    OCB_WorkPiece.ComponentProperty["TableBottom.lbl_Axis_" +
                                                                           TempIndex1 + "[" + TempIndex2 + "].Caption"] = AxisNameWorkpiece[ColumnCount - 1].ToString();
                                    SelectFrame = AxisNumberWorkpiece[ColumnCount - 1];
                                    OCB_WorkPiece.ComponentProperty["TableBottom.Inp_Axis_" +
                                                                            TempIndex1 + "[" + TempIndex2 + "].Value"] = curWorkpieceFrame.Origin[SelectFrame].ToString("0.00000");
                                }
                            }
                        }
                    }
                }
                   
                
            }
        }

        //该方法只用于工件偏置明细表中用于更新MPG偏置的数据
        private void UpdateMPGShiftWorkPieceData(int PageNo, int MPGShiftPageNo, int MPGShiftWorkPieceNo)
        {
            // Runs only when the shown page is the one that holds the MPG row; the parameters
            // shadow the class constants of the same names.
            if (PageNo != MPGShiftPageNo) { return; }
            int ColumnCount;
            // Reads the 16 shift values one by one, again zeroing axes not in group 1, and writes
            // them over the row that UpdateWorkPieceData has just filled.
            TWorkpieceFrame curWorkpieceFrame = new TWorkpieceFrame();
            for (int i = 0; i < 16; i++)
            {
                if (Machine.Param.AxesGroupOfAxis[i] == 1)
                {
                    curWorkpieceFrame.Origin[i] = Convert.ToDouble(Cnc.SystemVar[1, 1881 + i]);
                }
                else { curWorkpieceFrame.Origin[i] = 0; }
            }

            string TempIndex1 = MPGShiftWorkPieceNo.ToString();
            // With WorkPieceLineCount 3, row 3 is not below the limit, so the MPG row goes to the
            // bottom table.
            if (MPGShiftWorkPieceNo < WorkPieceLineCount)
            {
                for (ColumnCount = (CoordPageNo * MaxCoordCount) + 1; ColumnCount <= ((CoordPageNo * MaxCoordCount) + MaxCoordCount); ColumnCount++) //set Table Top
                {
                    String TempIndex2 = (ColumnCount - (CoordPageNo * MaxCoordCount)).ToString();
                    if (ColumnCount <= 16)
                    {
                        if (bHiddenAxis[ColumnCount - 1] == false)
                        {
                            OCB_WorkPiece.ComponentProperty["TableTop.lbl_Axis_" + TempIndex1 + "[" + TempIndex2 + "].Caption"] = AxisNameWorkpiece[ColumnCount - 1].ToString();
                            int MPGSelectFrame = AxisNumberWorkpiece[ColumnCount - 1];
                            OCB_WorkPiece.ComponentProperty["TableTop.Inp_Axis_" + TempIndex1 + "[" + TempIndex2 + "].Value"] = curWorkpieceFrame.Origin[MPGSelectFrame].ToString("0.00000");
                        }
                    }
                }
            }
            else
            {
                for (ColumnCount = (CoordPageNo * MaxCoordCount) + 1; ColumnCount <= ((CoordPageNo * MaxCoordCount) + MaxCoordCount); ColumnCount++) //set Table Bottom
                {
                    String TempIndex2 = (ColumnCount - (CoordPageNo * MaxCoordCount)).ToString();
                    if (ColumnCount <= 16)
                    {
                        if (bHiddenAxis[ColumnCount - 1] == false)
                        {
                            OCB_WorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + TempIndex1 + "[" + TempIndex2 + "].Caption"] = AxisNameWorkpiece[ColumnCount - 1].ToString();
                            int MPGSelectFrame = AxisNumberWorkpiece[ColumnCount - 1];
                            OCB_WorkPiece.ComponentProperty["TableBottom.Inp_Axis_" + TempIndex1 + "[" + TempIndex2 + "].Value"] = curWorkpieceFrame.Origin[MPGSelectFrame].ToString("0.00000");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new origin for the focused axis according to AutoSetMode, shows it, then stores
        /// the whole frame at the slot for the current row.
        /// </summary>
        private void sncLatchMachCord(int AutoSetMode)
        {
            // Every exception, including a failed parse of the input line, ends the latch with
            // nothing stored and focus returned.
            try //加入throw防麟，在画面切换后可能会有额外的输入
            {
                TWorkpieceFrame curWorkpieceFrame;
                int index = 0;
                int offset = 0;
                // Row and shift come from PageNo and PieceNo as set by the last focus change.
                GetCurWorkPieceIndexAndOffset(ref index, ref offset);
                // Starts from the stored frame so the other axes are written back unchanged.
                curWorkpieceFrame = GetCurWorkpieceFrame(index, offset);

                switch (AutoSetMode)
                {
                    case 0:  //Mech.
                        // The raw state value is divided by ten raised to the value in
                        // Cnc.State[261 + axis], e.g. 123456 with 3 gives 123.456.
                        curWorkpieceFrame.Origin[AxisNumberNow] = Cnc.State[101 + AxisNumberNow] / Math.Pow(10.0, Cnc.State[261 + AxisNumberNow]);
                        break;
                    case 1: //Rel.
                        // Same scaling as mode 0, from the state block at 141.
                        curWorkpieceFrame.Origin[AxisNumberNow] = Cnc.State[141 + AxisNumberNow] / Math.Pow(10.0, Cnc.State[261 + AxisNumberNow]);
                        break;
                    case 2: //Auxiliary
                        // Default step when Cnc.Param[17] is not 1, 2 or 3.
                        double MPGscalar = 0.001;  //全卡环境参数202

                        switch (Cnc.Param[17])
                        {
                            case 1:
                                MPGscalar = 0.01;// 0.01;  
                                break;
                            case 2:
                                MPGscalar = 0.001;// 0.001;  
                                break;
                            case 3:
                                MPGscalar = 0.0001;// 0.0001; 
                                break;
                        }

                        // In inch mode the step is divided by 25.4, e.g. 0.001 / 25.4 ≈ 0.0000394
                        // per count.
                        double HandWheelUnits = (Machine.State.isSI_Unit) ? MPGscalar : (MPGscalar / 25.4); 
                        // Only axis indices 0 to 2 have a register here; for any other focused
                        // axis the origin is left as read.
                        switch (AxisNumberNow)
                        {
                            case 0: //X轴
                                curWorkpieceFrame.Origin[0] = Cnc.PLC.RRegister[1026] * HandWheelUnits;
                                break;
                            case 1: //Y轴
                                curWorkpieceFrame.Origin[1] = Cnc.PLC.RRegister[1029] * HandWheelUnits;
                                break;
                            case 2: //Z轴
                                curWorkpieceFrame.Origin[2] = Cnc.PLC.RRegister[1032] * HandWheelUnits;
                                break;
                        }
                        break;
                    case 9: //增量坐标输入
                        this.RaiseReadInputLine(this, this);
                        curWorkpieceFrame.Origin[AxisNumberNow] = curWorkpieceFrame.Origin[AxisNumberNow] + Convert.ToDouble(InputLineValue);
                        break;
                    case 10:  //机械坐标基础上直接赋值
                        this.RaiseReadInputLine(this, this);
                        // Adds the input value to the scaled mechanical position, so entering 5 at
                        // position 100 gives 105.
                        curWorkpieceFrame.Origin[AxisNumberNow] = Cnc.State[101 + AxisNumberNow] / Math.Pow(10.0, Cnc.State[261 + AxisNumberNow]) + Convert.ToDouble(InputLineValue);
                        break;
                }

                 //在设置工件坐标系时给外部偏移赋0值
                if (Machine.MPGShiftUsable)
                { 
                    // The shift value of the focused axis is zeroed for every mode except 9, the
                    // incremental one.
                    if(AutoSetMode==0 || AutoSetMode == 1 || AutoSetMode == 2 || AutoSetMode==10)
                    {
                      Cnc.SystemVar[1, 1881 + AxisNumberNow] = 0.0;
                    }
                }

                // Shows the result in the focused cell before the frame is stored.
                OCB_WorkPiece.ComponentProperty[InputFieldName + ".Value"] = curWorkpieceFrame.Origin[AxisNumberNow].ToString("0.00000");
         

                // Index 0 is stored directly, because the shift correction applies only above
                // index 2.
                if (index == 0)
                {
                    Cnc.WorkpieceFrame[0] = curWorkpieceFrame;//0轴放的是机械坐标
                }
                else if (index == MPGShiftWorkPieceNo && Machine.MPGShiftUsable)
                {
                    // The MPG row is stored as system variables, and only for axes in group 1.
                    for (int i = 0; i < 16; i++)
                    {
                        if (Machine.Param.AxesGroupOfAxis[i] == 1)
                        {
                            
                            Cnc.SystemVar[1, 1881 + i] = curWorkpieceFrame.Origin[i];
                        }
                    }
                }
                else
                {
                    // Other rows are stored one entry lower when MPG shift is enabled, e.g. index
                    // 8 goes to Cnc.WorkpieceFrame[7].
                    Cnc.WorkpieceFrame[index - offset] = curWorkpieceFrame;
                }
                OCB_WorkPiece.Focus();
            }
            catch { OCB_WorkPiece.Focus(); }
        }
 
        /// <summary>
        /// Marks the edit as handled, checks authority, reads the input line and writes it into the
        /// focused axis of the current row.
        /// </summary>
        void OCB_WorkPiece_OnRequestEdit(object sender, OpenCNC.Forms.OCBrowser.RequestEditEventArgs e)//对话框
        {
            //Check Authority
            e.bHandled = true;
            int index = 0;
            int offset = 0;
            GetCurWorkPieceIndexAndOffset(ref index, ref offset);
            // Checkauthority may show its own message before returning false.
            bool isCheckPass = Checkauthority(index);
            if (!isCheckPass) {
                // The input line is still read before the edit is abandoned.
                RaiseReadInputLine(this, this);
                OCB_WorkPiece.Focus();
                return; 
            }

            TWorkpieceFrame curWorkpieceFrame = GetCurWorkpieceFrame(index, offset);
            RaiseReadInputLine(this, this);
            // An empty input returns true and leaves the frame unchanged; a non-numeric or
            // out-of-range value returns false.
            bool isInputValueAcceptable = SetValueIntoWorkpieceFram(ref curWorkpieceFrame, InputLineValue, AxisNumberNow);
            // On rejection the message is shown, and the unchanged frame is still stored below.
            if (!isInputValueAcceptable)
            {
                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
            }
            // For the MPG row only the focused axis's system variable is written, followed by the
            // log post.
            if (index == MPGShiftWorkPieceNo && Machine.MPGShiftUsable)
            {
                Cnc.SystemVar[1, 1881 + AxisNumberNow] = curWorkpieceFrame.Origin[AxisNumberNow];
                Cnc.OPLogPost(49, 101); // EditWorkPieceOffet
            }
            else
            {
                // Stores the whole frame, with other axes as they were read.
                Cnc.WorkpieceFrame[index - offset] = curWorkpieceFrame;
            }
            // Refreshes the cell with the stored value formatted to five decimals.
            OCB_WorkPiece.ComponentProperty[InputFieldName + ".Value"] = curWorkpieceFrame.Origin[AxisNumberNow].ToString("0.00000");
        }

        /// <summary>
        /// Converts the screen position into a row index and into the shift of one that applies
        /// above index 2 when MPG shift is enabled.
        /// </summary>
        private void GetCurWorkPieceIndexAndOffset(ref int index, ref int offset)
        {
            // Example: page 1, 6 rows per page, row 2 gives index 8; with MPG shift enabled the
            // offset is 1, so callers use Cnc.WorkpieceFrame[7].
            index = (PageNo * WorkPiecePageCount) + PieceNo;
            offset = 0;
            // Index 3 with MPG shift enabled is the MPG row itself, which every caller checks for
            // and handles before using the offset.
            if (index > 2 && Machine.MPGShiftUsable) { offset = 1; }
        }

        /// <summary>
        /// 检测是否有写工件坐标系的权限
        /// </summary>
        /// <param name="WorkpieceFrameIndex">线性坐标系在WorkPieceFrame中对应的位置，由machparam.xml中决定</param>
        /// <returns></returns>
        private bool Checkauthority(int WorkpieceFrameIndex)
        {
            // A failed permission check returns false without a message here.
            if (!AuthoManager.CheckActionValid("EditWorkPiece"))
            {
                return false;
            }
            // When setting workpiece coordinates is turned off in the machine parameters, the user
            // is told and the edit is refused.
            if (!Machine.Param.isSetWorkPieceCoordVisible)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Machine::WorkPieceDisabled"),
                                         ResMap.Lookup("MMI::Machine::Title"));
                return false;
            }
            // The running state can block writing to the frame even when permission is granted.
            if (!isWritableWorkPiece(WorkpieceFrameIndex))
            {//Decide if it can SetCoord by this WorkpieceIndex
                ShowMessageBox.Show(ResMap.Lookup("MMI::Machine::SetInhibit"),
                                         ResMap.Lookup("MMI::Machine::Title"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 根据工件坐标系对应的index得到整row（线性坐标）的数据帧  一个frame里有当前workpieceindex下所有轴的数据
        /// </summary>
        /// <param name="WorkpieceFrameIndex"> FrameIndex=CoordOffset+PieceNo+StandardOffset;
        ///  CoordOffset代表所在页前面的总共笔数,PieceNo代表当前页数, StandardOffset偏移多少笔(G59为54，G54为53)</param>
        /// <param name="offset">工件偏置整个一行的偏移量</param>///
        /// <returns></returns>
        private TWorkpieceFrame GetCurWorkpieceFrame(int WorkpieceFrameIndex,int offset)
        {
            TWorkpieceFrame curWorkpieceFrame;
            //添加的MPG偏置，对于添加的MPG偏置所在行（当前是第三行）的数据要放在机械数据里，影响全局，其他坐标不影响全局，所以是和这一行是另外设置的，无所谓是否受限
            if (WorkpieceFrameIndex == MPGShiftWorkPieceNo && Machine.MPGShiftUsable)
            {
                // The MPG row is assembled from the system variables and not from the frame table,
                // with axes outside group 1 set to 0.
                curWorkpieceFrame = new TWorkpieceFrame();
                for (int i = 0; i < 16; i++)
                {
                    if (Machine.Param.AxesGroupOfAxis[i] == 1)
                    {
                        curWorkpieceFrame.Origin[i] = Convert.ToDouble(Cnc.SystemVar[1, 1881 + i]);
                    }
                    else { curWorkpieceFrame.Origin[i] = 0; }
                }
            }
            else
            {
                // All other rows come from the frame table with the shift subtracted.
                curWorkpieceFrame = Cnc.WorkpieceFrame[WorkpieceFrameIndex-offset];
            }
            return curWorkpieceFrame;
        }

        /// <summary>
        /// Writes one axis of the frame only when the text parses and lies within the limits of the
        /// current unit system.
        /// </summary>
        private bool SetValueIntoWorkpieceFram(ref TWorkpieceFrame wf, String Inupt, int AxisNumber)
        {
            double dInput;
            // An empty string counts as accepted and leaves the frame unchanged.
            if (Inupt.Length == 0)
                return true;
            try
            {
                // A parse failure returns false, and the frame stays unchanged.
                dInput = Convert.ToDouble(Inupt);
            }
            catch
            {
                return false;
            }
            // Range check against the SI or inch limits.
            bool AcceptableFlag = isValueAcceptable(dInput);
            if (!AcceptableFlag)
            {
                return false;
            }
            // Only the given axis is changed, which is why the frame is passed by ref.
            wf.Origin[AxisNumber] = dInput;
            return true;
        }

        private bool isValueAcceptable(double InputValue)
        {//Decide if a setting value is out of limit
            //******************************
            // Parameter Units -> SI Value, mm.
            //******************************
            if (Machine.State.isSI_Unit == true)
            {
                // Both bounds are inclusive, so values equal to a limit are accepted.
                if (InputValue > Machine.Limit.InputMaxValue || InputValue < Machine.Limit.InputMinValue)
                {
                    return false;
                }
            }
            else
            {
                // In inch mode the inch limits apply instead.
                if (InputValue > Machine.Limit.InputInchMaxValue || InputValue < Machine.Limit.InputInchMinValue)
                {
                    return false;
                }
            }
            return true;
        }

        private void ShowHelp(object sender, CncHelpEventArgs e)
        {
            this.RaiseShowHelp(this, e);
        }

        /// <summary>
        /// Allows writing in these cases: the machine is not busy, it is in the BStop state, or it
        /// is in feed hold and the frame fails isUsingWorkPieceSetting; all other states are
        /// refused.
        /// </summary>
        private bool isWritableWorkPiece(int WorkpieceFrameIndex)
        {
            // The first two checks allow writing regardless of which frame is meant.
            if (Machine.Status.isNotBusy)//剪枝 先看啥都干不了的状态
            { return true; }
            if (Machine.Status.isBStop)
            { return true; }

            // During feed hold, frames that isUsingWorkPieceSetting reports as used stay locked.
            if (Machine.Status.isFeedHold && (!isUsingWorkPieceSetting(WorkpieceFrameIndex)))//剪枝 只看当前使用的工件坐标系才算真的啥都干不了
            { return true; }
            return false;
        }
        /// <summary>
        /// Index 0 and the MPG row always count as used; any other row counts only when its shifted
        /// index equals Cnc.State[25].
        /// </summary>
        private bool isUsingWorkPieceSetting(int WorkpieceFrameIndex)
        {
            int mpgshift = 0;
            //外部偏移可设置
            if (WorkpieceFrameIndex == 0) { return true; }
            //通过设置MPG偏移表可写MPG偏置
            if (WorkpieceFrameIndex == MPGShiftWorkPieceNo && Machine.MPGShiftUsable) { return true; }
            // Applies the same shift rule as GetCurWorkPieceIndexAndOffset, so index 4 with MPG
            // shift enabled is compared as 3.
            if ((WorkpieceFrameIndex > 2) && (Machine.MPGShiftUsable)) { mpgshift = 1; }
            int CurWorkpieceFrameIndex = WorkpieceFrameIndex - mpgshift;
            if (CurWorkpieceFrameIndex == Cnc.State[25]) //允许修改当前坐标的
            { return true; }
            return false;
        }

        #endregion

        /// <summary>
        /// Reads the row settings, derives the paging, loads the page and prepares the axis layout;
        /// it resets every paging index to 0.
        /// </summary>
        public override void On_Load(object sender, EventArgs e)
        {
            try
            {
                // An empty attribute keeps the current value: MaxWorkPieceNum from
                // Machine.CncWorkPieceNum and 3 rows.
                string Value = CustomApi.GetXmlAttributeValue(Paths.Res.RePath("\\Common\\AppData\\workpiece.xml"), "Screen", "WorkPieceNumber");
                if (Value.Length != 0)
                {
                    MaxWorkPieceNum = Utility.FastIntParse(Value);
                }
                Value = CustomApi.GetXmlAttributeValue(Paths.Res.RePath("\\Common\\AppData\\workpiece.xml"), "Screen", "RowCount");
                if (Value.Length != 0)
                {
                    WorkPieceLineCount = Utility.FastIntParse(Value);
                }
            }
            catch
            {
                // Any exception while reading falls back to 32 frames and 3 rows per table.
                MaxWorkPieceNum = 32;
                WorkPieceLineCount = 3;
            }
            // Example: 3 rows give 6 per page, and 32 frames give ceil(32 / 6) = 6 pages.
            WorkPiecePageCount = WorkPieceLineCount * 2;
            WorkPiecePage = (int)Math.Ceiling((double)MaxWorkPieceNum / (double)WorkPiecePageCount);
            // The page must be loaded before any ComponentProperty writes below.
            OCB_WorkPiece.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\WorkPiece.xml"), true);
            PageNo = 0;
            PieceNo = 0;
            AxisNo = 0;
            CoordPageNo = 0;
            // Must run before UpdateLayout, which reads bHiddenAxis.
            SelectionAxis();
            // Clears every axis caption for the first coordinate page in both tables.
            for (int RowCount = 0; RowCount < WorkPieceLineCount; RowCount++)
            {
                String TopIndex = RowCount.ToString();
                String BottomIndex = (RowCount + WorkPieceLineCount).ToString();
                for (int ColumnCount = 1; ColumnCount <= MaxCoordCount; ColumnCount++)
                {
                    OCB_WorkPiece.ComponentProperty["TableTop.lbl_Axis_" + TopIndex + "[" + ColumnCount.ToString() + "].Caption"] = "";
                }
                for (int ColumnCount = 1; ColumnCount <= MaxCoordCount; ColumnCount++)
                {
                    OCB_WorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + BottomIndex + "[" + ColumnCount.ToString() + "].Caption"] = "";
                }
            }
            // Only visibility is set here; values are filled in On_Show and on timer ticks.
            UpdateLayout();
        }

        /// <summary>
        /// Starts the refresh, sets the next-coordinate-page button on every listed function key
        /// bar, and fills the data once before focusing.
        /// </summary>
        public override void On_Show(object sender, ActionEventArgs e)
        {
            tmr_300ms.Enabled = true;
            // The button is enabled only when there is more than one five-axis coordinate page.
            string NextPageEnabled = (CoordPageNumber > 1) ? "true" : "false";
            string[] FenuNames = new string[] { "MenuWorkPieceCord", "MenuWorkPieceCord_Lathe", "MenuWorkPieceCord_Mill", "MenuWorkPieceCord_Mill_Next" };
            foreach (string FenuName in FenuNames)
            {
                RaiseChangeFenuButton(this, new FenuEventArgs(FenuName, "WorkpieceNextPage", NextPageEnabled));
            }
            // Fills the data immediately, so the first display does not wait for a timer tick.
            UpdateWorkPieceData(PageNo);
            OCB_WorkPiece.Focus();
            OCB_WorkPiece.UpdateCoordData(true);
            OCB_WorkPiece.RefreshEnabled = true;
        }

        /// <summary>
        /// Stops every periodic update started by On_Show.
        /// </summary>
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            tmr_300ms.Enabled = false;
            OCB_WorkPiece.UpdateCoordData(false);
            OCB_WorkPiece.RefreshEnabled = false;
        }

        /// <summary>
        /// Each tick reloads every visible row, then overlays the MPG row with the current shift
        /// variables when MPG shift is enabled.
        /// </summary>
        void tmr_300ms_Tick(object sender, EventArgs e)                                     
        {
            UpdateWorkPieceData(PageNo);
            if (Machine.MPGShiftUsable)
            {
                UpdateMPGShiftWorkPieceData(PageNo, MPGShiftPageNo, MPGShiftWorkPieceNo);
            }
        }

        /// <summary>
        /// Only the finish action of the popup input screen is handled, and only when the sender is
        /// that screen type.
        /// </summary>
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            switch (e.Action)
            {
                case "ScrPopupInputModifyFinish":
                    if (sender is ScrPopupInput)
                    {
                        DoScrPopupInputModifyFinish((ScrPopupInput)sender);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs the authority check and then applies the popup's absolute, incremental or mass
        /// change to the current row.
        /// </summary>
        void DoScrPopupInputModifyFinish(ScrPopupInput Scr)
        {
            //Check Authority
            int index = 0;
            // The same row lookup is repeated inside each modify method.
            int offset = 0;
            GetCurWorkPieceIndexAndOffset(ref index, ref offset);
            // On refusal nothing is changed; Checkauthority shows any message.
            bool isCheckPass = Checkauthority(index);
            if (!isCheckPass) { return; }

            ScrPopupInput.ModifyType Type = Scr.GetModifyType();
            switch (Type)
            {
                case ScrPopupInput.ModifyType.Type_Absolute:
                    // Box 1 holds the value for the absolute and incremental types.
                    DoAbsoluteModify(Scr.GetTxtBoxContent(1));//1表示第一个框里的值
                    break;
                case ScrPopupInput.ModifyType.Type_Incremental:
                    DoIncrementalModify(Scr.GetTxtBoxContent(1));
                    break;
                case ScrPopupInput.ModifyType.Type_MassModify:
                    // Boxes 1 to 3 hold the first slot, the last slot and the increment.
                    DoMassModify(Scr.GetTxtBoxContent(1), Scr.GetTxtBoxContent(2), Scr.GetTxtBoxContent(3));
                    break;
            }
        }

        /// <summary>
        /// Sets the focused axis to the given value; a rejected value returns silently, while an
        /// empty one writes back the unchanged frame.
        /// </summary>
        void DoAbsoluteModify(string ModifyValue)
        {

            int index = 0;
            int offset = 0;
            GetCurWorkPieceIndexAndOffset(ref index, ref offset);
            TWorkpieceFrame curWorkpieceFrame = GetCurWorkpieceFrame(index, offset);
            // Range and parse checks happen in SetValueIntoWorkpieceFram.
            bool isInputValueAcceptable = SetValueIntoWorkpieceFram(ref curWorkpieceFrame, ModifyValue, AxisNumberNow);
            if (!isInputValueAcceptable)
            {
                return;
            }
            // The MPG row writes only the focused axis's system variable and logs the edit.
            if (index == MPGShiftWorkPieceNo && Machine.MPGShiftUsable)
            {
                Cnc.SystemVar[1, 1881 + AxisNumberNow] = curWorkpieceFrame.Origin[AxisNumberNow];
                Cnc.OPLogPost(49, 101); // EditWorkPieceOffet
            }
            else
            {
                Cnc.WorkpieceFrame[index - offset] = curWorkpieceFrame;
            }
            // The focused cell shows the stored value.
            OCB_WorkPiece.ComponentProperty[InputFieldName + ".Value"] = curWorkpieceFrame.Origin[AxisNumberNow].ToString("0.00000");
        }

        /// <summary>
        /// Adds the given amount to the focused axis of the current row.
        /// </summary>
        void DoIncrementalModify(string ModifyValue)
        {
            double dInput = 0;
            try
            {
                // A non-numeric amount aborts without a message.
                dInput = Convert.ToDouble(ModifyValue);
            }
            catch
            {
                return;
            }
            // The limit check applies to the increment and not to the resulting sum.
            bool AcceptableFlag = isValueAcceptable(dInput);
            if (!AcceptableFlag)
            {
                return;
            }

            int index = 0;
            int offset = 0;
            GetCurWorkPieceIndexAndOffset(ref index, ref offset);
            TWorkpieceFrame curWorkpieceFrame = GetCurWorkpieceFrame(index, offset);
            // Example: origin 10.5 plus 0.25 gives 10.75.
            curWorkpieceFrame.Origin[AxisNumberNow] += dInput;
            // The MPG row writes one system variable; other rows store the whole frame.
            if (index == MPGShiftWorkPieceNo && Machine.MPGShiftUsable)
            {
                Cnc.SystemVar[1, 1881 + AxisNumberNow] = curWorkpieceFrame.Origin[AxisNumberNow];
                Cnc.OPLogPost(49, 101); // EditWorkPieceOffet
            }
            else
            {
                Cnc.WorkpieceFrame[index - offset] = curWorkpieceFrame;
            }
            OCB_WorkPiece.ComponentProperty[InputFieldName + ".Value"] = curWorkpieceFrame.Origin[AxisNumberNow].ToString("0.00000");
        }

        /// <summary>
        /// Adds one amount to a range of one-based Origin slots of the current row.
        /// </summary>
        void DoMassModify(string From, string End, string ModifyValue)
        {
            int IFrom = 0;
            int IEnd = 0;
            double dInput = 0;
            try
            {
                // Any parse failure among the three boxes aborts the whole change.
                IFrom = Convert.ToInt32(From);
                IEnd = Convert.ToInt32(End);
                dInput = Convert.ToDouble(ModifyValue);
            }
            catch
            {
                return;
            }
            // The limit check applies to the increment only.
            bool AcceptableFlag = isValueAcceptable(dInput);
            if (!AcceptableFlag)
            {
                return;
            }

            int index = 0;
            int offset = 0;
            GetCurWorkPieceIndexAndOffset(ref index, ref offset);
            TWorkpieceFrame curWorkpieceFrame = GetCurWorkpieceFrame(index, offset);

            //ArgumentOutOfRangeException
            IFrom = (IFrom > 1) ? IFrom : 1;    //防止IFrom不在1到16之间发生异常
            // Together with the clamp above, keeps the range within 1 to 16; e.g. 0 to 20 becomes
            // 1 to 16. When From ends up above End the loop does nothing.
            IEnd = (IEnd < 16) ? IEnd : 16;    //防止IEnd不在1到16之间发生异常
            // For the MPG row each slot i is written to system variable 1880 + i, so slot 1 goes
            // to 1881, and each write is logged.
            if (index == MPGShiftWorkPieceNo && Machine.MPGShiftUsable)
            {
                for (int i = IFrom; i <= IEnd; i ++)
                {
                    // The slots index Origin directly and do not go through AxisNumberWorkpiece.
                    curWorkpieceFrame.Origin[i - 1] += dInput;
                    Cnc.SystemVar[1, 1880 + i] = curWorkpieceFrame.Origin[i - 1];
                    Cnc.OPLogPost(49, 101);
                }
                return;
            }

            // The range is applied to the frame first, and the frame is then stored once.
            for (int i = IFrom; i <= IEnd; i++)
            {
                curWorkpieceFrame.Origin[i - 1] += dInput;
            }
            // Uses the same shifted slot as the other write paths.
            Cnc.WorkpieceFrame[index - offset] = curWorkpieceFrame;
        }

        /// <summary>
        /// Asks for confirmation, checks authority, then replaces the current row with a newly
        /// constructed frame.
        /// </summary>
        private void ClearCurrentWorkPieceTable(object sender, EventArgs e)
        {
            // Only an explicit No stops the clearing.
            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("MMI::Message::ClearCurrentWorkPieceTable"), "ClearCurrentWorkPieceTable", MMI_MessageBox.InputButton.YesNo);
            //如果选否，则直接返回
            if (result == DialogResult.No)
            {
                return;
            }
            //获取当前一笔工件偏置的索引和偏移量
            //下面的index和offset都用来定位数据
            //MpgShiftOffSet不用删除，因为如果MPG偏置数据不归零 ，实际的工件坐标系为0空间
            int index = 0;
            int offset = 0;
            // The same row resolution as every other write path.
            GetCurWorkPieceIndexAndOffset(ref index, ref offset);
            // A refusal leaves the row unchanged.
            if (!Checkauthority(index)) { return; }
            // A freshly constructed frame supplies the values written to every axis.
            TWorkpieceFrame curWorkpieceFrame = new TWorkpieceFrame();
            //如果正好是MPG偏置则直接赋值给系统变量
            if (index == MPGShiftWorkPieceNo && Machine.MPGShiftUsable)
            {
                // The MPG row gets all 16 system variables, 1881 to 1896, each followed by a log
                // post.
                for (int i = 1; i <= 16; i++)
                {
                    Cnc.SystemVar[1, 1880 + i] = curWorkpieceFrame.Origin[i - 1];
                    Cnc.OPLogPost(49, 101);
                }
                return;
            }

            // Other rows are replaced in the frame table at the shifted index.
            Cnc.WorkpieceFrame[index - offset] = curWorkpieceFrame;
        }
    }
}
