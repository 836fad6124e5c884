/*
 * Keeps a log of program runs in an OCCycleEdit table, which is saved to Records.str in the user
 * directory and reloaded on load. Selecting a main program calls AddWorkRecord. When
 * PLC.RRegister[1000] is above zero, it first writes the run in progress as a new top row, then
 * starts tracking the newly selected program in the table header. FormatLineXml builds rows and
 * TranslateWorkData reads them back; both follow m_SchemaList, which InitSchemaInfo must fill from
 * the schema file during On_Load before either runs. While the screen is shown, a 500 ms timer
 * refreshes the elapsed work time, and the table can be cleared after confirmation or exported as
 * tab-separated text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

using System.IO;
using System.Xml;

namespace Calleno.MMICommon
{
    public class Scr_WorkRecord : ScreenBase
    {
        /// <summary>
        /// Table control that shows and stores the records. It is created in InitComponent, so code
        /// that can run earlier must check it for null, as OnResize does.
        /// </summary>
        OCCycleEdit OCY_WorkRecord;
        Timer tmr_500ms;
        /// <summary>
        /// State of the run in progress: program name, the program's first-line comment, and start
        /// date and time. These fill the labels and are stored as the table header in the form
        /// "date;time;program;comment".
        /// </summary>
        string CurFileName;
        string CurFileComment;
        string StartDate;
        string StartTime;
        /// <summary>
        /// Visible row index that OnFocusChanged highlighted last; -1 means nothing is highlighted
        /// yet, so no row needs its colors restored.
        /// </summary>
        int PreLineNo;
        /// <summary>
        /// Original line colors, captured from row 0's header on the first focus change and written
        /// back to the row that loses the highlight. An empty string means they have not been
        /// captured yet.
        /// </summary>
        string OCY_BackColor;
        string OCY_ForeColor;
        /// <summary>
        /// One column of the record table as read from the schema: its field name, a Storage of a
        /// letter (L or R) followed by an address for columns read from registers, and a format
        /// that controls numeric scaling.
        /// </summary>
        class SchemaInfo
        {
            public string FieldName = String.Empty;
            public string Storage = String.Empty;
            public string Format = String.Empty;

            public SchemaInfo(
                string _fieldname,
                string _storage,
                string _format
                )
            {
                this.FieldName = _fieldname;
                this.Storage = _storage;
                this.Format = _format;
            }
        }
        /// <summary>
        /// Columns in schema order. This order sets the Field order in row XML, the export column
        /// order and the slot order in TranslateWorkData.
        /// </summary>
        List<SchemaInfo> m_SchemaList;

        #region -- Layout --
        public override void SetChildFocus()
        {
            this.OCY_WorkRecord.Focus();
        }

        public void SiblingPanelLearning(Panel LearnPanel)
        {
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
        }

        /// <summary>
        /// ReLayout.Point(0, 0) is (0, 0) at any stretch, so the screen sits at the parent's
        /// top-left corner and takes the panel's size.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }
        #endregion

        #region --  Event --
        /// <summary>
        /// F9 opens the work-record help page; all other keys are ignored here.
        /// </summary>
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.F9)
            {
                this.RaiseShowHelp(this, new CncHelpEventArgs("HelpWorkRecord.htm",""));
            }
        }


        /// <summary>
        /// The schema path must be set and InitSchemaInfo run before any FormatLineXml call below,
        /// because rows are built from m_SchemaList.
        /// </summary>
        public override void On_Load(object sender, EventArgs e)
        {
            OCY_WorkRecord.CycleSchema = Paths.Res.RePath(@"\Common\Schema\Schema_WorkRecord.xml");
            OCY_WorkRecord.LoadPage(Paths.Res.RePath(@"\Common\AppData\XML_WorkRecord.xml"),true);
            InitSchemaInfo(OCY_WorkRecord.CycleSchema);

            OCY_WorkRecord.LoadCycleFile(Paths.Dir.User+@"\Records.str");

            //Get the StartDate and StartTime
            string sHeader = OCY_WorkRecord.Header;
            // The header is the "date;time;program;comment" string written by AddWorkRecord, so
            // four ';'-separated parts are expected. Part 2, the stored program name, is not used;
            // the label shows the program the CNC reports as current instead.
            if (sHeader.Length > 0)
            {
                string[] s = sHeader.Split(";".ToCharArray());
                this.StartDate = s[0].Trim();
                this.StartTime = s[1].Trim();
                this.CurFileName = OpenCNC.Cnc.State.CurrentProgram;
                this.CurFileComment = s[3].Trim();
                this.OCY_WorkRecord.ComponentProperty["Lab_CurProgram.Caption"] = this.CurFileName;
                this.OCY_WorkRecord.ComponentProperty["Lab_CurComment.Caption"] = this.CurFileComment;
                this.OCY_WorkRecord.ComponentProperty["Lab_StartDateTime.Caption"] = this.StartDate + " " + this.StartTime;
            }

            //If there is nothing in the records, add a default cycle to the box draw the WorkRecord
            if (OCY_WorkRecord.Length == 0)
            {
                // An empty file gets a single table-end row, so the table has a last row for
                // On_Show to overwrite. It is saved at once so the file matches the screen.
                OCY_WorkRecord.InsertCycle(0, "CycleEdit");
                this.OCY_WorkRecord.LineXml[0] = FormatLineXml(
                    OpenCNC.ResMap.Lookup("MMI::WorkRecord::TableEnd"), 
                    "", "", "", "", "", false);
                OCY_WorkRecord.SaveCycleFile(Paths.Dir.User+@"\Records.str");
            }
            // Fits the table to the client area now that it exists.
            this.OnResize(e);
        }

        public override void On_Show(object sender, OpenCNC.Forms.ActionEventArgs e)
        {
            this.PutTitleString(OpenCNC.ResMap.Lookup("MMI::WorkRecord::Title"));

            // Rewrites the last row as the table-end row each time the screen is shown. This needs
            // at least one row, which On_Load and ClearWorkRecord provide.
            this.OCY_WorkRecord.LineXml[OCY_WorkRecord.Length - 1] = FormatLineXml(OpenCNC.ResMap.Lookup("MMI::WorkRecord::TableEnd"), "", "", "", "", "", false);
            this.OCY_WorkRecord.Focus();
            // Refresh and the timer run only while the screen is visible; On_Hide turns both off.
            this.OCY_WorkRecord.RefreshEnabled = true;
            tmr_500ms.Enabled = true;
        }

        public override void On_Hide(object sender, OpenCNC.Forms.ActionEventArgs e)
        {
            OCY_WorkRecord.RefreshEnabled = false;
            tmr_500ms.Enabled = false;
        }

        private void tmr_500ms_Tick(object sender, EventArgs e)
        {
            OCY_WorkRecord.ComponentProperty["Lab_WorkTime.Caption"] = GetWorkTime();
        }

        /// <summary>
        /// The elapsed time of the current run is State[9] minus the value that AddWorkRecord
        /// stored in RegistryVar[10020] when it closed the previous run. The difference is split as
        /// seconds into h:mm:ss. For 3725: 3725 % 60 = 5 seconds, 3725 / 60 = 62, 62 % 60 = 2
        /// minutes and 62 / 60 = 1 hour, giving "1:02:05". Hours are not padded or capped, so 100
        /// hours shows as "100:00:00".
        /// </summary>
        private string GetWorkTime()
        {
            int WorkHour, WorkMin, WorkSec;
            int T1, T2, runTime;

            runTime = OpenCNC.Cnc.State[9] - OpenCNC.Cnc.RegistryVar[10020];
            T2 = runTime;
            WorkSec = T2 % 60;
            T1 = T2 / 60; T2 = T1;
            WorkMin = T2 % 60;
            T1 = T2 / 60; T2 = T1;
            WorkHour = T2;

            return WorkHour.ToString() + ":" + WorkMin.ToString("00") + ":" + WorkSec.ToString("00");
        }

        #endregion

        #region -- Operation --
        /// <summary>
        /// The color fields start empty rather than null because OnFocusChanged tests their Length.
        /// PreLineNo starts at -1 because no row is highlighted yet.
        /// </summary>
        public Scr_WorkRecord():base()
        {
            StartDate = "";
            StartTime = "";
            CurFileName = "";
            CurFileComment = "";
            OCY_BackColor = "";
            OCY_ForeColor = "";
            this.PreLineNo = -1;
            CreateScreen();
            this.PreLoad();
        }

        /// <summary>
        /// Builds the table and timer only while isLoaded is false. AddWorkRecord also calls this,
        /// so a program selected before the screen is first shown still has a table to write to.
        /// Events are wired and the timer is left disabled before On_Load reads the files.
        /// </summary>
        public override void InitComponent()
        {
            if (this.isLoaded == false)
            {
                OCY_WorkRecord = new OCCycleEdit();
                this.tmr_500ms = new System.Windows.Forms.Timer();
                

                AddBrowserControlIntoScreen(OCY_WorkRecord);

                // OCY_WorkRecord
                this.OCY_WorkRecord.HStretch = ReLayout.HStretch; 
                this.OCY_WorkRecord.VStretch = ReLayout.VStretch; 
                this.OCY_WorkRecord.Header = "";
                this.OCY_WorkRecord.Location = ReLayout.Point(0, 0);
                this.OCY_WorkRecord.Size = new System.Drawing.Size(this.Width, this.Height);
                this.OCY_WorkRecord.RefreshEnabled = false;
                this.OCY_WorkRecord.Text = "OCY_WorkRecord";
                this.OCY_WorkRecord.OnFocusChanged += new OCCycleEdit.BrowserEventHandler(OCY_WorkRecord_OnFocusChanged);
                this.OCY_WorkRecord.OnRequestEdit += new OCCycleEdit.RequestEditEventHandler(OCY_WorkRecord_OnRequestEdit);

                // tmr_500ms
                this.tmr_500ms.Interval = 500; 
                this.tmr_500ms.Enabled = false; 
                this.tmr_500ms.Tick += new EventHandler(this.tmr_500ms_Tick); 

                // On_Load gets a null EventArgs here and passes it on to OnResize.
                this.On_Load(this, null);
            }
        }

        /// <summary>
        /// Setting ClientSize can raise OnResize before the table exists, which is why OnResize
        /// checks for null. The DoSelectedMainProgram subscription is made here rather than in
        /// On_Show, so runs are logged even while the screen is hidden.
        /// </summary>
        void CreateScreen()
        {
            this.ClientSize = ReLayout.Size(560, 320);
            this.ScreenName = "Scr_WorkRecord";
            this.CloseButtonVisible = false;
            MMIApi.DoSelectedMainProgram += new Calleno.MMICommon.MMIApi.DoSelectedMainProgramEventHandler(MMIApi_DoSelectedMainProgram);

            AddAction("DoShowWorkRecord", new DoActionHandler(DoShowWorkRecord));
            AddAction("DoExitWorkRecord", new DoActionHandler(DoExitWorkRecord));
            AddAction("DoAddWorkRecord", new DoActionHandler(DoAddWorkRecord));
            AddAction("DoClearWorkRecord", new DoActionHandler(DoClearWorkRecord));
            AddAction("DoSaveWorkRecord", new DoActionHandler(DoSaveWorkRecord));
        }

        void DoShowWorkRecord(object sender, EventArgs e)
        {
            this.RaiseSwitchScreen((object)this, true);
        }
        void DoExitWorkRecord(object sender, EventArgs e)
        {
            this.RaiseBackPreScreen(this, e);
        }
        void DoAddWorkRecord(object sender, EventArgs e)
        {
            this.AddWorkRecord("", "");
        }
        /// <summary>
        /// Clears only after a Yes answer, then reloads Records.str, which ClearWorkRecord has just
        /// rewritten with the single end row.
        /// </summary>
        void DoClearWorkRecord(object sender, EventArgs e)
        {
            string title = OpenCNC.ResMap.Lookup("MMI::WorkRecord::Title");
            string sMessage = OpenCNC.ResMap.Lookup("MMI::ClearWorkRecord");
            MMI_MessageBox.InputButton InputType = MMI_MessageBox.InputButton.YesNo;
            DialogResult ret = ShowMessageBox.Show(sMessage, title, InputType);
            if (ret != DialogResult.Yes)
            {
                return;
            }
            else
            {
                this.ClearWorkRecord();
                OCY_WorkRecord.LoadCycleFile(Paths.Dir.User+@"\Records.str");
            }
        }
        void DoSaveWorkRecord(object sender, EventArgs e)
        {
            string rootPath = MMIApi.GetParamExternalDevice();
            string Title = OpenCNC.ResMap.Lookup("MMI::WorkRecord::Title");
            string ExportPath, sMessage;
            MMI_MessageBox.InputButton InputType = MMI_MessageBox.InputButton.YesNo;

            // Offers WorkRec.txt in the external-device root. An existing file needs overwrite
            // confirmation, and declining returns without refocusing the table. A new file needs a
            // non-empty name and an existing folder; otherwise an error message is shown.
            // Cancelling the dialog only refocuses the table.
            DialogResult ret = FileDialogBox.ShowSave(Title, rootPath, "*.*", "WorkRec.txt");
            switch (ret)
            {
                case DialogResult.OK:
                    if (File.Exists(FileDialogBox.SelectedDirPath + "\\" +FileDialogBox.SelectedFileName))
                    {
                        sMessage = FileDialogBox.SelectedFileName + OpenCNC.ResMap.Lookup("MMI::Program::OverWrite");

                        if (ShowMessageBox.Show(sMessage, Title, InputType) != DialogResult.Yes)
                        {
                            return;
                        }
                        ExportPath = FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName;
                        ExportWorkRecord(ExportPath);
                    }
                    else if (FileDialogBox.SelectedFileName.Length > 0 && Directory.Exists(FileDialogBox.SelectedDirPath))
                    {
                        ExportPath = FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName;
                        ExportWorkRecord(ExportPath);
                    }
                    else
                    {
                        ShowMessageBox.Show(OpenCNC.ResMap.Lookup("MMI::InputCorrectName"), Title);
                    }
                    break;
                default:
                    break;
            }
            this.OCY_WorkRecord.Focus();
        }
        protected override void OnResize(EventArgs e)
        {
            // The table fills the client rectangle supplied by the base class. The null check
            // covers resize events raised before InitComponent has created the table.
            Rectangle rec = base.GetClientRect();
            if (OCY_WorkRecord != null)
            {
                this.OCY_WorkRecord.Location = new Point(rec.X, rec.Y);
                this.OCY_WorkRecord.Size = new Size(rec.Width, rec.Height);
            }
            base.OnResize(e);
        }



        /// <summary>
        /// Each main-program selection logs a run. The comment is the first line of the program
        /// file in the NC folder.
        /// </summary>
        private void MMIApi_DoSelectedMainProgram(object sender, Calleno.MMICommon.MMIApi.MainProgramEventArgs e)
        {
            this.AddWorkRecord(e.MainProgram, this.ReadFirstLineComment(Paths.CncDir.NC + @"\" + e.MainProgram));
        }

        /// <summary>
        /// Returns the file's first line as it is, or an empty string if the file cannot be opened
        /// or read. An empty file makes ReadLine return null, and AddWorkRecord then keeps the
        /// previous comment because it replaces only a non-null one.
        /// </summary>
        string ReadFirstLineComment(string FilePath)
        {
            string sReturn;
            StreamReader SR = null;
            try
            {
                sReturn = "";
                SR = new StreamReader(FilePath);
                if (SR != null)
                {
                    sReturn = SR.ReadLine();
                    SR.Close();
                }
                return sReturn;
            }
            catch
            {
                if (SR != null)
                {
                    SR.Close();
                }
                return "";
            }
        }
        public void AddWorkRecord(string FileName, string FileComment)
        {
            this.InitComponent();
            string sFormat;
            //Save previous cycle first

            if (OpenCNC.Cnc.PLC.RRegister[1000] > 0)
            {
                this.OCY_WorkRecord.InsertCycle(0, "CycleEdit");
                this.OCY_WorkRecord.Update();
                sFormat = this.FormatLineXml(this.CurFileName,
                                                this.StartDate,
                                                this.StartTime,
                                                GetWorkTime(),
                                                this.OCY_WorkRecord.ComponentProperty["Dis_PartCount.Value"],
                                                this.CurFileComment,
                                                true);
                if (sFormat.Length > 0)
                {
                    this.OCY_WorkRecord.LineXml[0] = sFormat;
                }
                OpenCNC.Cnc.RegistryVar[10020] = OpenCNC.Cnc.State[9];
            }

            //Add new cycle
            this.StartDate = DateTime.Now.Date.ToShortDateString();
            this.StartTime = DateTime.Now.ToShortTimeString();
            if (FileName.Length > 0)
            {
                this.CurFileName = FileName;
            }
            if (FileComment != null)
            {
                this.CurFileComment = FileComment;
            }
            this.OCY_WorkRecord.ComponentProperty["Lab_CurProgram.Caption"] = this.CurFileName;
            this.OCY_WorkRecord.ComponentProperty["Lab_CurComment.Caption"] = this.CurFileComment;
            this.OCY_WorkRecord.ComponentProperty["Lab_StartDateTime.Caption"] = this.StartDate + " " + this.StartTime;

           this.OCY_WorkRecord.Header = "";
           // The header is saved with the table so On_Load can restore the run in progress later.
           // On_Load splits it on ';' by position, so a ';' in the program name or comment shifts
           // the later parts.
           this.OCY_WorkRecord.Header = this.StartDate + ";" + this.StartTime + ";" + this.CurFileName + ";" + this.CurFileComment;
           this.OCY_WorkRecord.SaveCycleFile(Paths.Dir.User+@"\Records.str");
        }

        /// <summary>
        /// Highlights the focused row by setting colors on each schema column's component, named
        /// "L" + visible row + "_" + field name. The visible row is LineNo minus TopLine: LineNo 12
        /// with TopLine 10 gives row 2 and names such as "L2_Col_ProgName.BackColor". The
        /// previously highlighted row gets the original colors back first, then the new row turns
        /// yellow with blue text. PreLineNo holds a visible index, so after scrolling, the restored
        /// row is whichever row now sits at that position.
        /// </summary>
        private void OCY_WorkRecord_OnFocusChanged(object sender, OCCycleEdit.BrowserEventArgs e)
        {
            // The original colors are read from row 0's header once and reused afterwards.
            if (this.OCY_BackColor.Length == 0)
            {
                this.OCY_BackColor = this.OCY_WorkRecord.ComponentProperty["L0_LineHeader.BackColor"];
            }
            if (this.OCY_ForeColor.Length == 0)
            {
                this.OCY_ForeColor = this.OCY_WorkRecord.ComponentProperty["L0_LineHeader.ForeColor"];
            }
            int ActualLineNo = OCY_WorkRecord.LineNo - OCY_WorkRecord.TopLine;
	        int cnt;
            if (this.PreLineNo != -1)
            {
                string sNo = this.PreLineNo.ToString();
                for (cnt = 0; cnt < this.m_SchemaList.Count; cnt++)
                {
                    OCY_WorkRecord.ComponentProperty["L" + sNo + "_" + m_SchemaList[cnt].FieldName + ".BackColor"] = OCY_BackColor;
                    OCY_WorkRecord.ComponentProperty["L" + sNo + "_" + m_SchemaList[cnt].FieldName + ".ForeColor"] = OCY_ForeColor;
                }
            }
            string sActualLineNo = ActualLineNo.ToString();

            for (cnt = 0; cnt < this.m_SchemaList.Count; cnt++)
            {
                OCY_WorkRecord.ComponentProperty["L" + sActualLineNo + "_" + m_SchemaList[cnt].FieldName + ".BackColor"] = "255,255,0";
                OCY_WorkRecord.ComponentProperty["L" + sActualLineNo + "_" + m_SchemaList[cnt].FieldName + ".ForeColor"] = "0,0,255";
            }
            this.PreLineNo = ActualLineNo;
        }
        /// <summary>
        /// Every edit request is marked as handled here, without making any change.
        /// </summary>
        private void OCY_WorkRecord_OnRequestEdit(object sender, OCCycleEdit.RequestEditEventArgs e)
        {
            e.bHandled = true;
        }
        /// <summary>
        /// The count is read once before the loop because Length drops with each delete at index 0.
        /// The table is left with only the table-end row and saved at once, so Records.str matches
        /// it.
        /// </summary>
        private void ClearWorkRecord()
        {
            int rowCnt = OCY_WorkRecord.Length;
            for (int cnt = 0; cnt < rowCnt; cnt++)
            {
                OCY_WorkRecord.DeleteCycle(0);
            }
            OCY_WorkRecord.InsertCycle(0, "CycleEdit");
            this.OCY_WorkRecord.LineXml[0] = FormatLineXml(OpenCNC.ResMap.Lookup("MMI::WorkRecord::TableEnd"), "", "", "", "", "", false);
            OCY_WorkRecord.SaveCycleFile(Paths.Dir.User+@"\Records.str");

        }
        /// <summary>
        /// Writes a tab-separated file, replacing any existing one. The first line is "No" followed
        /// by each schema field's label, looked up in ResMap under "MMI::WorkRecord::" plus the
        /// field name. Then comes one line per table row, numbered from 0 and including the
        /// table-end row, and each line ends with a tab. Any exception closes the writer and is
        /// reported in a message box instead of being thrown.
        /// </summary>
        private void ExportWorkRecord(string ExportFilePath)
        {
            string WorkData, OutStr;
            StreamWriter SW = null;

            try
            {
                SW = new StreamWriter(ExportFilePath, false);
                OutStr = OpenCNC.ResMap.Lookup("MMI::WorkRecord::No") + "\t";
                for (int i = 0; i < this.m_SchemaList.Count; i++)
                {
                    OutStr = OutStr + OpenCNC.ResMap.Lookup("MMI::WorkRecord::" + m_SchemaList[i].FieldName) + "\t";
                }
                SW.WriteLine(OutStr);
                for (int cnt = 0; cnt < OCY_WorkRecord.Length; cnt++)
                {
                    WorkData = OCY_WorkRecord.LineXml[cnt];
                    OutStr = cnt.ToString() + "\t" + this.TranslateWorkData(WorkData);
                    SW.WriteLine(OutStr);
                }
                SW.Close();
                ShowMessageBox.Show(OpenCNC.ResMap.Lookup("MMI::WorkRecord::ExportTo") + @"\" + ExportFilePath, OpenCNC.ResMap.Lookup("MMI::WorkRecord::Title"));
            }
            catch (Exception e)
            {
                if (SW != null)
                {
                    SW.Close();
                }
                ShowMessageBox.Show("Error: Output WorkRecord Err : " + e.Message);
            }
        }
        /// <summary>
        /// Escapes the five XML special characters so the comment can sit inside the double-quoted
        /// Value attribute that FormatLineXml writes. For example, a&lt;b &amp; "x" becomes
        /// a&amp;lt;b &amp;amp; &amp;quot;x&amp;quot;, and every other character is copied
        /// unchanged.
        /// </summary>
        private string TranslateComment(string comment)
        {
            string sTrans = "";
            int i;
            string curStr;
            for (i = 0; i < comment.Length; i++)
            {
                curStr = comment.Substring(i, 1);
                switch (curStr)
                {
                    case "&":
                        sTrans = sTrans + "&amp;";
                        break;
                    case "<":
                        sTrans = sTrans + "&lt;";
                        break;
                    case ">":
                        sTrans = sTrans + "&gt;";
                        break;
                    case "'":
                        sTrans = sTrans + "&apos;";
                        break;
                    case "\"":
                        sTrans = sTrans + "&quot;";
                        break;
                    default:
                        sTrans = sTrans + curStr;
                        break;
                }
            }
            return sTrans;
        }

       /// <summary>
       /// Builds one row as &lt;Cycle Name="CycleEdit"&gt; with one Field element per schema
       /// column, in schema order. The six known column names take the matching argument. Other
       /// columns are empty unless isCustomize is true, in which case the value is read live from
       /// the register named by the column's Storage.
       /// </summary>
       private string FormatLineXml(string ProgName,
                                   string StartDate,
                                   string StartTime,
                                   string TotalTime,
                                   string PartCount,
                                   string Comment,
                                   bool isCustomize)
       {
           string strXml = "<Cycle Name=\"CycleEdit\">";
           string strCol;
           string sValue;

           for (int i = 0; i < this.m_SchemaList.Count; i++)
           {
                strCol = this.m_SchemaList[i].FieldName;
                sValue = "";
                switch (strCol)
                {
                    case "Col_ProgName":
                        sValue = ProgName;
                        break;
                    case "Col_StartDate":
                        sValue = StartDate;
                        break;
                    case "Col_StartTime":
                        sValue = StartTime;
                        break;
                    case "Col_TotalTime":
                        sValue = TotalTime;
                        break;
                    case "Col_PartCount":
                        sValue = PartCount;
                        break;
                    case "Col_Comment":
                        sValue = TranslateComment(Comment);
                        break;
                    default:
                        if (!isCustomize)
                        {
                            sValue = "";
                            break;
                        }

                        string sStorage = m_SchemaList[i].Storage;
                        int nAddr;
                        string sFormat, sPowerStr;
                        int nPointPos;
                        double dPower;
                        try
                        {
                            // Storage "L" reads RegistryVar and "R" reads PLC.RRegister, at the
                            // address that follows the letter. Any other letter leaves the value
                            // empty. Any exception, such as an empty Storage or a non-numeric
                            // address, is swallowed and the value stays empty.
                            switch (sStorage[0])
                            {
                                case 'L':
                                    nAddr = Convert.ToInt32(sStorage.Substring(1));
                                    sFormat = m_SchemaList[i].Format.ToLower();
                                    // Formats containing "long" or "double" are numeric, and a
                                    // digit count between ':' and 'f' divides the value by that
                                    // power of ten. For "Long:3f", lowercased to "long:3f", ':' is
                                    // at 4 and 'f' at 6, so the one character "3" is read, dPower
                                    // is 1000, and a register value of 12345 gives "12.345".
                                    // Numeric formats without 'f' give the raw value, and any
                                    // other format reads the register as a string.
                                    if (sFormat.IndexOf("long") > -1 || sFormat.IndexOf("double") > -1)
                                    {
                                        if (sFormat.IndexOf("f") > -1)
                                        {
                                            nPointPos = sFormat.IndexOf("f") - sFormat.IndexOf(":") - 1;
                                            sPowerStr = sFormat.Substring(sFormat.IndexOf(":") + 1, nPointPos);
                                            dPower = Math.Pow(10, Convert.ToDouble(sPowerStr));
                                            sValue = Convert.ToString(OpenCNC.Cnc.RegistryVar[nAddr] / dPower);
                                        }
                                        else
                                        {
                                            sValue = Convert.ToString(OpenCNC.Cnc.RegistryVar[nAddr]);
                                        }
                                    }
                                    else
                                    {
                                        sValue = OpenCNC.Cnc.RegistryVar.GetString(nAddr);
                                    }
                                    break;
                                case 'R':
                                    nAddr = Convert.ToInt32(sStorage.Substring(1));
                                    sFormat = m_SchemaList[i].Format.ToLower();
                                    if (sFormat.IndexOf("long") > -1 || sFormat.IndexOf("double") > -1)
                                    {
                                        if (sFormat.IndexOf("f") > -1)
                                        {
                                            nPointPos = sFormat.IndexOf("f") - sFormat.IndexOf(":") - 1;
                                            sPowerStr = sFormat.Substring(sFormat.IndexOf(":") + 1, nPointPos);
                                            dPower = Math.Pow(10, Convert.ToDouble(sPowerStr));
                                            sValue = Convert.ToString(OpenCNC.Cnc.PLC.RRegister[nAddr] / dPower);
                                        }
                                        else
                                        {
                                            sValue = Convert.ToString(OpenCNC.Cnc.PLC.RRegister[nAddr]);
                                        }
                                    }
                                    else
                                    {
                                        sValue = OpenCNC.Cnc.PLC.RRegister.GetString(nAddr);
                                    }
                                    break;
                                default:
                                    break;
                            }

                        }
                        catch { }
                        break;
                }
                strXml = strXml + "<Field Name=\"" + strCol + "\" Value=\"" + sValue + "\"" + "/>";
            }
            strXml = strXml + "</Cycle>";
            return strXml;
        }
        /// <summary>
        /// Turns one row's XML back into tab-separated values in schema order. Each slot starts as
        /// a single space, so a column missing from the row exports as " ". At the Cycle end tag
        /// the slots are joined, each followed by a tab. If no end tag is reached or parsing
        /// throws, the result is an empty string. With schema [Col_ProgName, Col_StartDate] and a
        /// row holding only Col_ProgName "O1", the result is "O1\t \t".
        /// </summary>
        private string TranslateWorkData(string WorkData)
        {
            StringReader SRD = new StringReader(WorkData);
            string sTsv;
            List<string> sWorkRecord = new List<string>();
            for (int i = 0; i < this.m_SchemaList.Count; i++)
            {
                sWorkRecord.Add(" ");
            }
            bool isResereved;
            XmlTextReader XTR = new XmlTextReader(SRD);

            string queryNode;
            queryNode = "";
            string result;
            if (XTR == null)
            {
                return "";
            }
            // With no resolver, the reader does not fetch external references.
            XTR.XmlResolver = null;
            try
            {
                while (XTR.Read())
                {
                    switch (XTR.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Only a Cycle whose Name is CycleEdit is read; any other Cycle is
                            // skipped.
                            if (XTR.Name == "Cycle")
                            {
                                isResereved = false;
                                while (XTR.MoveToNextAttribute())
                                {
                                    if (XTR.Name == "Name" && XTR.Value == "CycleEdit")
                                    {
                                        isResereved = true;
                                    }
                                }
                                if (!isResereved)
                                {
                                    XTR.Skip();
                                }
                            }

                            // A Field is read by position: its first attribute must be Name and
                            // its second must be Value.
                            if (XTR.Name == "Field")
                            {
                                XTR.MoveToNextAttribute();
                                if (XTR.Name == "Name")
                                {
                                    queryNode = XTR.Value;
                                }
                                XTR.MoveToNextAttribute();
                                if (XTR.Name == "Value")
                                {
                                    for (int i = 0; i < m_SchemaList.Count; i++)
                                    {
                                        if (queryNode == m_SchemaList[i].FieldName)
                                        {
                                            sWorkRecord[i] = XTR.Value;
                                            break;
                                        }
                                    }
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (XTR.Name == "Cycle")
                            {
                                XTR.Close();
                                result = "";
                                for (int i = 0; i < sWorkRecord.Count; i++)
                                {
                                    result = result + sWorkRecord[i] + "\t";
                                }
                                return result;
                            }
                            break;
                    }
                }
            }
            catch { }
            return result = "";
        }

        /// <summary>
        /// Rebuilds m_SchemaList from the schema file, starting from an empty list, so a missing
        /// file leaves no columns and rows with no fields. Only elements after a cycle element
        /// whose name attribute is exactly CycleEdit are used, and element names are matched
        /// case-insensitively. Within each field, the text of its name, storage and format or
        /// inputformat child elements is collected. On the field's end tag a SchemaInfo is added if
        /// a name was found.
        /// </summary>
        void InitSchemaInfo(string SchemaFile)
        {
            string sFieldName = "";
            string sStorage = "";
            string sFormat = "Long";

            bool isResereved = false;
            m_SchemaList = new List<SchemaInfo>();
            if (!File.Exists(SchemaFile))
                return;
                        XmlTextReader XTR = new XmlTextReader(Utility.StreamReader(SchemaFile, "SCHEMA_KEY_PLACEHOLDER"));
            if (XTR == null)
            {
                return;
            }
            XTR.XmlResolver = null;
            // Exceptions while parsing are swallowed, and any fields added so far are kept.
            try
            {
                while (XTR.Read())
                {
                    switch (XTR.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (XTR.Name.ToLower() == "cycle")
                            {
                                while (XTR.MoveToNextAttribute())
                                {
                                    if (XTR.Name.ToLower() == "name" && XTR.Value == "CycleEdit")
                                    {
                                        isResereved = true;
                                    }
                                }
                            }
                            else
                            {
                                if (isResereved)
                                {
                                    switch (XTR.Name.ToLower())
                                    {
                                        case "name":
                                            XTR.Read();
                                            if (XTR.NodeType == XmlNodeType.Text)
                                            {
                                                sFieldName = XTR.Value;
                                            }
                                            break;
                                        case "storage":
                                            XTR.Read();
                                            if (XTR.NodeType == XmlNodeType.Text)
                                            {
                                                sStorage = XTR.Value;
                                            }
                                            break;
                                        case "format":
                                        case "inputformat":
                                            XTR.Read();
                                            if (XTR.NodeType == XmlNodeType.Text)
                                            {
                                                sFormat = XTR.Value;
                                            }
                                            break;
                                    }
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Closing the reader at the cycle end makes the next Read return
                            // false, which ends the loop.
                            if (XTR.Name.ToLower() == "cycle")
                            {
                                XTR.Close();
                            }
                            else if (XTR.Name.ToLower() == "field")
                            {
                                if (sFieldName != "")
                                {
                                    this.m_SchemaList.Add(new SchemaInfo(sFieldName, sStorage, sFormat));
                                }
                                // Name and storage are reset for each field, but the format is
                                // not. A field without a format element takes the previous field's
                                // format, or "Long" for the first field.
                                sFieldName = "";
                                sStorage = "";
                            }
                            break;
                        case XmlNodeType.Attribute:
                            break;
                        case XmlNodeType.Text:
                            break;
                        default:
                            break;
                    }
                }
            }
            catch { }
        }

        #endregion
    }
}
