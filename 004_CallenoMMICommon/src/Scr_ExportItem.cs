/*
 * Screen where the operator picks which data sets listed in ExportItem to export, and which then
 * copies the matching files to a chosen directory. Eight check boxes, indexed by ExportItem with
 * box 0 as select-all, sit over an OCBrowser page that supplies labels, hints and panels. The
 * registered actions drive the flow. DoSysFileExportSelect opens the selection step.
 * DoSelectESysFileLoc snapshots the boxes into m_bCheckList, asks for a directory and opens the
 * query step on OK. DoExportSysFile then calls ExportTo, which reads only that snapshot.
 * m_bSelectMode limits keyboard handling to the selection step. InitComponent must run first,
 * because its On_Load call allocates m_bCheckList.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_ExportItem : ScreenBase
    {
        /// <summary>
        /// These values double as indices into m_checkBoxList and m_bCheckList, so their order must
        /// match the box order. MAX_SELECTITEM is 8, the same count that InitComponent hard-codes
        /// into m_nTotalItem.
        /// </summary>
        public enum ExportItem
        {
            ALLSELECT = 0,
            PLC,
            PARAMETER,
            PARAMETEREXT,
            MACROALARM,
            REGISTRY,
            SPLCADATA,
            ECAMDATA,
            MAX_SELECTITEM,
        }
        /// <summary>
        /// Chooses what DoShowExportItem opens: the editable check boxes, or the read-only summary
        /// that shows the target path.
        /// </summary>
        public enum SelectStep
        {
            SELECTITEM = 0,
            QUERY,
        }

		/// <summary>
		/// Number of check boxes, set to 8 in InitComponent. Every loop over the boxes, and the
		/// size of m_bCheckList, depend on it.
		/// </summary>
		int m_nTotalItem;

        Calleno.OpenCNC.Forms.OCBrowser OCB_ExportItem;
        /// <summary>
        /// Box that last received focus. CheckedItem acts on it, so it stays null until some box
        /// has been focused.
        /// </summary>
        private CheckBox activeBox = null;

        /// <summary>
        /// Index of the focused box, or -1 when SetChildFocus finds no enabled box. F2 and the
        /// wrap-around navigation start from it.
        /// </summary>
        int m_nCurrCus;

        /// <summary>
        /// Snapshot of the boxes' Checked states, taken by Btn_OK_Click. It is static, so every
        /// instance shares it, and each On_Load replaces it with an all-false array.
        /// </summary>
        static bool[] m_bCheckList;

        //==================================
        // Init
        public void InitFenuActionDic()
        {
            // Maps each action name to its handler. The three handlers run the selection,
            // directory and export steps.
            AddAction("DoSysFileExportSelect", DoSysFileExportSelect);
            AddAction("DoExportSysFile", DoExportSysFile);
            AddAction("DoSelectESysFileLoc", DoSelectESysFileLoc);
        }

        /// <summary>
        /// True during the selection step. ScreenKeyDown ignores every key while it is false.
        /// </summary>
        bool m_bSelectMode = true;
        #region system function
        void CreateScreen()
        {
            ScreenName = "Scr_ExportItem";
        }



        //-------------------------------
        List<CheckBox> m_checkBoxList = new List<CheckBox>();
        /// <summary>
        /// ScreenName is set before PreLoad runs, and the actions are registered last.
        /// </summary>
        public Scr_ExportItem()
        {
            CreateScreen();
            PreLoad();
            InitFenuActionDic();
        }
        //==================================
        // Init
        public override void InitComponent()
        {
            // Controls are built only while isLoaded is false.
            if (!isLoaded)
            {
                SuspendLayout();

                ClientSize = ReLayout.Size(800, 470);

                // Rows that fit below the select-all box: the height left after a 95-pixel top and
                // a 155-pixel bottom margin, divided into 30-pixel rows. With a stretch of 1 and a
                // client height of 470, (470 − 95 − 155) / 30 gives 7, so each column holds
                // nPreLineMax + 1 = 8 boxes.
                int nPreLineMax = (int)((ClientSize.Height / MMIConfig.ScreenStretch - 95 - 155) / 30 * MMIConfig.ScreenStretch);

                int nBoxCount = 0;
                m_nTotalItem = 8;

                for (int i = 0; i < m_nTotalItem; i++)
                {
                    CheckBox box = new CheckBox();
                    string sExportTitle = GetItemResmap(i);
                    // An empty resource lookup falls back to the built-in English title for the
                    // item.
                    if (sExportTitle != null && sExportTitle.Length == 0)
                    {
                        sExportTitle = GetItemString(i, "");
                    }
                    box.Text = sExportTitle;
                    // Box 0, select-all, sits alone at (10, 70). The other boxes fill columns from
                    // top to bottom.
                    if ((ExportItem)i == ExportItem.ALLSELECT)
                    {
                        box.Location = ReLayout.Point(10, 70);
                    }
                    else
                    {
                        // nBoxCount counts only item boxes. With 8 per column, all seven items
                        // land in column 0 at y = 95, 120 and so on up to 245. An eighth item
                        // would start a second column, one third of the scaled width to the right.
                        box.Location = ReLayout.Point(10 + ((int)(this.Width * MMIConfig.ScreenStretch) / 3 * (nBoxCount / (nPreLineMax + 1))), 95 + (25 * (nBoxCount % (nPreLineMax + 1))));
                        nBoxCount++;
                    }
                    box.Size = ReLayout.Size(160, 25);
                    box.Font = new Font(MMIConfig.DefAppFontType, 14 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
                    box.Enabled = true;
                    box.TabStop = false;
                    box.GotFocus += new EventHandler(CheckBox_GotFocus);
                    box.LostFocus += new EventHandler(CheckBox_LostFocus);
                    box.Click += new EventHandler(CheckBox_Click);
                    m_checkBoxList.Add(box);
                    Controls.Add(m_checkBoxList[i]);
                    // This 12-point font replaces the 14-point one set a few lines earlier, so it
                    // is the size that shows.
                    m_checkBoxList[i].Font = new Font(MMIConfig.DefAppFontType, (int)(12 * MMIConfig.ScreenStretch), FontStyle.Regular);
                }

                // The browser page covers the whole screen from (0, 0). Its GotFocus handler sends
                // focus back to a box, which makes keyboard navigation wrap around.
                OCB_ExportItem = new Calleno.OpenCNC.Forms.OCBrowser();
                OCB_ExportItem.HStretch = ReLayout.HStretch;
                OCB_ExportItem.VStretch = ReLayout.VStretch;
                OCB_ExportItem.Location = new Point(0, 0);
                OCB_ExportItem.Size = new Size((int)(this.Width), (int)(this.Height));
                OCB_ExportItem.BorderStyle = BorderStyle.None;
                OCB_ExportItem.GotFocus += new EventHandler(OCB_ExportItem_GotFocus);
                OCB_ExportItem.RefreshEnabled = false;
                AddBrowserControlIntoScreen(OCB_ExportItem);

                ResumeLayout(false);
                // On_Load must come after the loop because it sizes m_bCheckList from
                // m_nTotalItem.
                On_Load(this, null);
            }
        }
        #endregion
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }

        #region On/Off
        public override void On_Load(Object sender, EventArgs e)
        {
            // Loads the page's labels and panels. m_bCheckList is then reset to all false, which
            // discards any earlier selection.
            OCB_ExportItem.LoadPage(Paths.Res.RePath("\\Common\\AppData\\SysFileExportSelect.xml"), true);
            m_bCheckList = new bool[m_nTotalItem];
        }



        public override void On_Show(Object sender, ActionEventArgs e)
        {
            // Builds a suffix that lists the subfolders of the maker resource root, with the
            // folder that Str.Equ matches to common shown as COM. For example, folders common, ENG
            // and CHT give (COM/ENG/CHT).
            System.IO.DirectoryInfo m_res = new System.IO.DirectoryInfo(Paths.Res.Maker.Root);
            System.IO.DirectoryInfo[] DirList = m_res.GetDirectories();
            String Language = "(";
            for (int i = 0; i < DirList.Length; i++)
            {
                System.IO.DirectoryInfo di = DirList[i];

                if (Str.Equ(di.Name, "common"))
                {
                    Language += "COM/";
                }
                else
                {
                    Language = Language + di.Name + "/";
                }
            }
            // Drops the trailing slash left by the loop before the parenthesis is closed.
            Language = Language.Remove(Language.Length - 1, 1);
            Language += ")";

            OCB_ExportItem.ComponentProperty["Lab_MLanguageTitle.Caption"] = ResMap.Lookup("MMI::SysFile::Export::MultiLanguage") + Language;

            // Each show checks every enabled box again, so the selection starts with all items.
            // Disabled boxes keep their state.
            for (int i = 0; i < m_nTotalItem; i++)
            {
                if (!m_checkBoxList[i].Enabled)
                    continue;

                m_checkBoxList[i].Checked = true;
            }
        }

        public override void SetChildFocus()
        {
            // Focus goes to the first enabled box, or to the screen itself when none is enabled
            // (-1).
            m_nCurrCus = GetFirstItem();
            if (m_nCurrCus > -1)
                m_checkBoxList[m_nCurrCus].Focus();

            else
                Focus();
        }

        protected override void OnResize(EventArgs e)
        {
            // This grey is also the colour that CheckBox_LostFocus restores when a box loses its
            // gold highlight.
            BackColor = Color.FromArgb(192, 192, 192);
            base.OnResize(e);
        }
        #endregion

        /// <summary>
        /// Query step: every box is disabled so the selection can no longer change, the summary
        /// panel and conclusion label appear, and the hint shows the chosen directory. ExportTo
        /// enables the boxes again later.
        /// </summary>
        public void OpenQueryInfo()
        {
            for (int i = 0; i < m_checkBoxList.Count; i++)
            {
                m_checkBoxList[i].Enabled = false;
            }
            OCB_ExportItem.ComponentProperty["Pan_Comment.Visible"] = "True";
            OCB_ExportItem.ComponentProperty["Lab_ExportConclusion.Visible"] = "True";
            OCB_ExportItem.ComponentProperty["Lab_ItemHint.FontSize"] = "14";
            OCB_ExportItem.ComponentProperty["Lab_ItemHint.Caption"] = ResMap.Lookup("MMI::SysFile::Export::FilePath") + "\n" + FileDialogBox.SelectedDirPath;
            m_bSelectMode = false;
        }

        public void OpenSelectItem()
        {
            // Boxes are enabled again before the refocus, because a disabled box cannot take
            // focus.
            InitialItemStatus();
            if (m_nCurrCus >= 0)
                m_checkBoxList[m_nCurrCus].Focus();

            OCB_ExportItem.ComponentProperty["Pan_Comment.Visible"] = "False";
            OCB_ExportItem.ComponentProperty["Lab_ExportConclusion.Visible"] = "False";
            OCB_ExportItem.ComponentProperty["Lab_ItemHint.FontSize"] = "12";
            m_bSelectMode = true;
        }

        public void InitialItemStatus()
        {
            for (int i = 0; i < m_checkBoxList.Count; i++)
            {
                GetItemString(i, "None");
                m_checkBoxList[i].Enabled = true;
            }
            // Indices 6 and 7 are SPLCADATA and ECAMDATA. They are disabled and unchecked when the
            // machine lacks the matching feature, which keeps them out of the export.
            if (!Machine.isEnableSerialPLCAxis)
            {
                m_checkBoxList[6].Enabled = false;
                m_checkBoxList[6].Checked = false;
            }
            if (!Machine.isEnableECam)
            {
                m_checkBoxList[7].Enabled = false;
                m_checkBoxList[7].Checked = false;
            }
        }

        void DoExportSysFile(Object sender, EventArgs e)
        {
            // Exports to the directory picked in DoSelectESysFileLoc, using the snapshot taken
            // there.
            ExportTo(FileDialogBox.SelectedDirPath);
        }

        public override void ScreenKeyDown(Object sender, KeyEventArgs e)
        {
            if (m_bSelectMode)
            {
                switch (e.KeyCode)
                {
                    case Keys.F2:
                        // Moves focus to the next enabled box after m_nCurrCus and wraps past the
                        // end. With m_nCurrCus at 7 and 8 boxes, i = 0 gives temp 8, which wraps
                        // to 0. The candidates run from m_nCurrCus + 1 round to m_nCurrCus itself.
                        for (int i = 0; i < m_nTotalItem; i++)
                        {
                            int temp = i + m_nCurrCus + 1;
                            if (temp >= m_nTotalItem)
                            {
                                temp = i + m_nCurrCus + 1 - m_nTotalItem;
                            }
                            if (m_checkBoxList[temp].Enabled)
                            {
                                m_checkBoxList[temp].Focus();
                                return;
                            }
                        }
                        break;

                    case Keys.F1:
                        // F1 only snapshots the boxes into m_bCheckList.
                        Btn_OK_Click();
                        break;

                    case Keys.Return:
                    case Keys.Space:
                    case Keys.F3:
                        if (!m_bSelectMode)
                            return;
                        // Return and F3 flip the focused box inside CheckedItem; Space does not,
                        // as explained there.
                        CheckedItem(e.KeyCode, false);
                        break;
                    default:
                        break;
                }
            }
        }

        void DoSelectESysFileLoc(Object sender, EventArgs e)
        {
            // The snapshot must be taken before CheckExistItem runs, because that method reads
            // m_bCheckList rather than the boxes.
            Btn_OK_Click();

            if (!CheckExistItem())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::Export::EmptyItem"));
                return;
            }
            m_bSelectMode = false;
            FileDialogBox.RaiseEvent += new DoBrowserActionEventHandler(RaiseBrowserAction);
            // On OK the function keys switch through SysFileE_Item_Compelete and the query step
            // opens. Otherwise '..' is sent and selection mode resumes.
            if (FileDialogBox.ShowDirectory(ResMap.Lookup("MMI::SysFile::Expoert::SysFileTitle"), MMIApi.GetParamExternalDevice(), "", "") == DialogResult.OK)
            {
                RaiseChangeFenu(this, new HintEventArgs("SysFileE_Item_Compelete"));
                DoShowExportItem(SelectStep.QUERY);
            }
            else
            {
                RaiseChangeFenu(this, new HintEventArgs(".."));
                m_bSelectMode = true;
            }
        }

        void DoSysFileExportSelect(Object sender, EventArgs e)
        {
            RaiseSwitchScreen(this, false);
            DoShowExportItem(SelectStep.SELECTITEM);
            SetChildFocus();
        }

        void DoShowExportItem(SelectStep tStepInfo)
        {
            // Any panel that was active is hidden and this screen is brought to the front before
            // the step's controls change.
            if (ActivePanel != null)
            {
                setScreenHide(this.ActivePanel);
                setScreenFront(this);
                this.ActivePanel = null;
            }

            if (tStepInfo == SelectStep.QUERY)
                OpenQueryInfo();
            else
                OpenSelectItem();
        }

        bool CheckExistItem()
        {
            // True if any snapshot entry is set, including select-all at index 0.
            for (int i = 0; i < m_bCheckList.Length; i++)
            {
                bool exist = m_bCheckList[i];
                if (exist)
                {
                    return true;
                }
            }
            return false;
        }
        #region CheckBox Function
        void OCB_ExportItem_GotFocus(Object sender, EventArgs e)
        {
            // Focus reaching the browser means it has left the range of boxes. From the last
            // enabled box it wraps to the first, and from the first to the last. With boxes 0 to 5
            // enabled and 6 and 7 disabled, leaving box 5 returns to box 0.
            if (m_nCurrCus == GetLastItem())
                m_nCurrCus = GetFirstItem();

            else if (m_nCurrCus == GetFirstItem())
                m_nCurrCus = GetLastItem();

            if (m_nCurrCus > -1)
                m_checkBoxList[m_nCurrCus].Focus();
        }

        int GetFirstItem()
        {
            // Lowest enabled index, or -1 when every box is disabled, as in the query step.
            for (int i = 0; i < m_nTotalItem; i++)
            {
                if (m_checkBoxList[i].Enabled)
                    return i;
            }
            return -1;
        }
        int GetLastItem()
        {
            for (int i = m_nTotalItem - 1; i >= 0; i--)
            {
                if (m_checkBoxList[i].Enabled)
                    return i;
            }
            return -1;
        }

        void Btn_OK_Click()
        {
            for (int i = 0; i < m_nTotalItem; i++)
            {
                // Copies the live Checked states into the shared snapshot. ExportTo and
                // CheckExistItem read only this copy, so a box changed after the last call does
                // not affect the export.
                m_bCheckList[i] = m_checkBoxList[i].Checked;
            }
        }
        /// <summary>
        /// English fallback titles. An index outside ExportItem returns strDefault.
        /// </summary>
        static public string GetItemString(int nIndex, string strDefault)
        {
            switch ((ExportItem)nIndex)
            {
                case ExportItem.PLC:
                    return "PLC Ladder";
                case ExportItem.PARAMETER:
                    return "Parameter";
                case ExportItem.PARAMETEREXT:
                    return "ParameterExt";
                case ExportItem.MACROALARM:
                    return "Macro Alarm";
                case ExportItem.REGISTRY:
                    return "Registry Data";
                case ExportItem.SPLCADATA:
                    return "SPLCA Parameter";
                case ExportItem.ECAMDATA:
                    return "ECam Data";
                case ExportItem.ALLSELECT:
                    return "Select All";
                default:
                    break;
            }
            return strDefault;
        }

        /// <summary>
        /// Localized titles from the resource map. An index outside ExportItem gives an empty
        /// string, which makes InitComponent fall back to GetItemString.
        /// </summary>
        static public string GetItemResmap(int nIndex)
        {
            switch ((ExportItem)nIndex)
            {
                case ExportItem.PLC:
                    return ResMap.Lookup("MMI::Common::PLC");
                case ExportItem.PARAMETER:
                    return ResMap.Lookup("MMI::Common::Parameter");
                case ExportItem.PARAMETEREXT:
                    return ResMap.Lookup("MMI::Common::ParameterExt");
                case ExportItem.MACROALARM:
                    return ResMap.Lookup("MMI::Common::MacroAlarm");
                case ExportItem.REGISTRY:
                    return ResMap.Lookup("MMI::Common::Registry");
                case ExportItem.SPLCADATA:
                    return ResMap.Lookup("MMI::Common::SerialPLCAxisParam");
                case ExportItem.ECAMDATA:
                    return ResMap.Lookup("MMI::Common::ECamData");
                case ExportItem.ALLSELECT:
                    return ResMap.Lookup("MMI::Common::SelectAll");
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Hint text for each item, shown in the browser's Lab_ItemHint when the matching box gets
        /// focus.
        /// </summary>
        static public string GetItemHintRestoreResmap(int nIndex)
        {
            string sRestoreHint = "";
            switch ((ExportItem)nIndex)
            {
                case ExportItem.ALLSELECT:
                    sRestoreHint = ResMap.Lookup("MMI::SysFile::Export::AllSelect");
                    break;
                case ExportItem.PLC:
                    sRestoreHint = ResMap.Lookup("MMI::SysFile::Export::PLC");
                    break;
                case ExportItem.PARAMETER:
                    sRestoreHint = ResMap.Lookup("MMI::SysFile::Export::Parameter");
                    break;
                case ExportItem.PARAMETEREXT:
                    sRestoreHint = ResMap.Lookup("MMI::SysFile::Export::ParameterExt");
                    break;
                case ExportItem.MACROALARM:
                    sRestoreHint = ResMap.Lookup("MMI::SysFile::Export::MacroAlarm");
                    break;
                case ExportItem.REGISTRY:
                    sRestoreHint = ResMap.Lookup("MMI::SysFile::Export::Registry");
                    break;
                case ExportItem.SPLCADATA:
                    sRestoreHint = ResMap.Lookup("MMI::SysFile::Export::SerialPLCAxisParam");
                    break;
                case ExportItem.ECAMDATA:
                    sRestoreHint = ResMap.Lookup("MMI::SysFile::Export::ECamData");
                    break;
                default:
                    sRestoreHint = "";
                    break;
            }
            return sRestoreHint;
        }

        void CheckBox_GotFocus(object sender, EventArgs e)
        {
            // A sender whose runtime type name is not exactly CheckBox is ignored, and that
            // includes a CheckBox subclass.
            if (sender.GetType().Name != "CheckBox")
                return;

            activeBox = (CheckBox)sender;
            activeBox.BackColor = Color.Gold;

            for (int i = 0; i < m_checkBoxList.Count; i++)
            {
                if (activeBox == m_checkBoxList[i])
                {
                    // m_nCurrCus follows focus by reference match, so focus from the mouse and
                    // from the keyboard both update the cursor used by F2 and by the hint.
                    m_nCurrCus = i;
                    break;
                }
            }

            OCB_ExportItem.ComponentProperty["Lab_ItemHint.Caption"] = GetItemHintRestoreResmap(m_nCurrCus);
        }

        /// <summary>
        /// Restores the screen's background, which removes the gold highlight.
        /// </summary>
        void CheckBox_LostFocus(object sender, EventArgs e)
        {
            if (sender.GetType().Name != "CheckBox")
                return;

            ((CheckBox)sender).BackColor = this.BackColor;
        }

        void CheckBox_Click(object sender, EventArgs e)
        {
            // When Click fires, a CheckBox with the default AutoCheck has already toggled itself.
            // CheckedItem is therefore told this is a mouse click and uses Checked as it is, and
            // the result is snapshotted at once.
            CheckedItem(Keys.Space, true);
            Btn_OK_Click();
        }

        /// <summary>
        /// Applies a toggle to activeBox and keeps the select-all box in step with the items.
        /// Return and F3 flip the box here. Space from the keyboard is treated as a toggle still to
        /// come, so the box is left alone and its inverted state is used in every test. A mouse
        /// click has already flipped the box.
        /// </summary>
        protected void CheckedItem(Keys enterKeys, bool isMouseClick)
        {
            bool bIsAllChecked = true;

            if (activeBox.GetType().Name != "CheckBox")
                return;

            if (enterKeys != Keys.Space && !isMouseClick)
            {
                activeBox.Checked = !activeBox.Checked;
            }

            //檢查ALL選項
            if (activeBox == m_checkBoxList[0])
            {
                // Select-all was toggled: every enabled item takes its new state, and disabled
                // items keep theirs.
                bool bAll = m_checkBoxList[0].Checked;
                if (enterKeys == Keys.Space && !isMouseClick)
                    bAll = !bAll;

                for (int i = 1; i < m_nTotalItem; i++)
                {
                    if (!m_checkBoxList[i].Enabled)
                        continue;

                    m_checkBoxList[i].Checked = bAll;
                }
            }

            //確認是否選完所有Item
            for (int i = 1; i < m_nTotalItem; i++)
            {
                if (!m_checkBoxList[i].Enabled)
                    continue;

                // A pending Space toggle on the active box is counted here as well. After the
                // loop, select-all is set to whether every enabled item is checked, unless
                // select-all itself was the active box. For example, with PLC unchecked by mouse
                // and the rest checked, bIsAllChecked is false and box 0 is cleared.
                bool bTemp = m_checkBoxList[i].Checked;
                if (activeBox == m_checkBoxList[i] && enterKeys == Keys.Space && !isMouseClick)
                    bTemp = !bTemp;

                if (!bTemp)
                    bIsAllChecked = false;
            }

            //為選完所有Item時,勾選ALL選項
            if (activeBox != m_checkBoxList[0])
                m_checkBoxList[0].Checked = bIsAllChecked;
        }
        #endregion

        /// <summary>
        /// Collects the source files for every item set in the snapshot, copies them to DesPath and
        /// reports the result. It returns Abort when nothing was collected, Cancel when the copy
        /// fails (reported as a missing external device), and OK after the success message.
        /// </summary>
        public DialogResult ExportTo(
            string DesPath)
        {
            List<string> SrcPath = new List<string>();
            for (int curID = 0; curID < m_bCheckList.Length; curID++)
            {
                // ALLSELECT adds no files of its own. Only item indices add paths, some as fixed
                // files and some as lists from the install helpers.
                if (m_bCheckList[curID])
                {
                    switch ((ExportItem)curID)
                    {
                        case ExportItem.PLC:
                            SrcPath.AddRange(Frm_Install.GetBackupPLCFiles());
                            break;
                        case ExportItem.PARAMETER:
                            SrcPath.Add(Paths.Dir.Param + @"\param.dat");
                            break;
                        case ExportItem.PARAMETEREXT:
                            SrcPath.AddRange(Frm_Install.GetBackupParamExtFiles());
                            break;
                        case ExportItem.MACROALARM:
                            SrcPath.AddRange(Frm_Install.GetBackupMacroAlarmFiles());
                            break;
                        case ExportItem.REGISTRY:
                            SrcPath.Add(Paths.Dir.User + @"\Registry.dat");
                            break;
                        case ExportItem.SPLCADATA:
                            SrcPath.Add(Paths.Dir.Param + @"\SerialParam.dat");
                            break;
                        case ExportItem.ECAMDATA:
                            SrcPath.Add(Paths.Dir.Param + @"\ECAM.xml");
                            break;
                        default:
                            break;
                    }
                }
                // Every box is enabled again on this pass, which undoes the disabling done by
                // OpenQueryInfo.
                m_checkBoxList[curID].Enabled = true;
            }

            // The list can also be empty when items are checked but their helper lists come back
            // empty.
            if (SrcPath.Count == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::Export::EmptyItem"));
                return DialogResult.Abort;
            }

            if (!FileUtilities.FileCopyBox.ListCopyTo(SrcPath, DesPath, false, false))
            {
                ShowMessageBox.Show(MMIApi.ExternalDeviceNotExist());
                return DialogResult.Cancel;
            }

            ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Export::Success"));
            return DialogResult.OK;
        }
    }
}
