/*
 * Drives a screen where the user picks which items take part in a backup or a restore, with one
 * checkbox per SelectItem value, built in InitComponent over an OCBrowser page that draws the
 * labels and places the text boxes. ProcessAction receives action strings and sets m_nType before
 * DoShowSelectItem moves the screen through its steps: item selection, file name, file comment and
 * query. Each Open* method switches label visibility and decides which text box may be edited. The
 * selection lives in the static m_bCheckList, which Btn_OK_Click fills from the checkboxes and
 * which static helpers read or overwrite for other code; On_Load allocates it, so those helpers
 * need a loaded instance first. For restore, GetFolderRecordByZip reads which items a zip holds,
 * from its comment or its folder list, and CalculateTotalTime turns the checked items' sizes into
 * time estimates.
 */
using Microsoft.WindowsCE.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Install_Backup;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Overrides InitComponent, On_Load, On_Show, ProcessAction, ScreenKeyDown and SetChildFocus
    /// from ScreenBase; InitComponent does its setup only while isLoaded is false, and the file,
    /// comment and query steps are all shown on this one screen by switching label visibility
    /// rather than by moving to other screens.
    /// </summary>
    public class Scr_SelectItem : ScreenBase
    {
        #region Properties

        /// <summary>
        /// Picks backup or restore behaviour. m_nType holds it, and the Open* methods,
        /// InitialItemStatus, the focus hints and CalculateTotalTime all branch on it, so
        /// ProcessAction sets it before it shows any entry step.
        /// </summary>
        public enum EShowType
        {
            SysBack,
            SysRestr
        }

        /// <summary>
        /// The order of these members matters: each member's integer value is the index of its
        /// checkbox in m_checkBoxList and its slot in m_bCheckList and m_strFolderSize. Code uses
        /// the literal indexes 0 and 1 for OBMETEC and ALLSELECT and starts its item loops at 2, so
        /// adding or moving a member shifts all three. MAX_SELECTITEM is the item count, 15, and
        /// sizes the arrays.
        /// </summary>
        public enum SelectItem
        {
            OBMETEC,   // SB
            ALLSELECT,       // Select All
            PLC,	        // PLC Ladder
            PARAMETER,	    // Parameter
            PARAMETEREXT,	// Parameter Ext
            MACRO,           // Macro
            REGISTRY,        // Registry Data
            OCRES,        // OC Residence Folder
            HISTORYALARM,	    // History Alarm
            OPLOG,	            // OpLog File
            DRIVERPARAM,	    // Driver Parameter
            DATALOG,	    // DataLog File
            AUTHODATA,      // Autho Data.
            SPLCADATA,      // Serial PLCA Data.
            ECAMDATA,       // ECam Data.
            MAX_SELECTITEM  // Max Select Item
        }

        /// <summary>
        /// Steps handed to DoShowSelectItem. The BACK* members show a step again while keeping what
        /// the user already typed or chose, where the plain members reset it. SELECTITEM has no
        /// branch of its own and reaches the final else in DoShowSelectItem, which resets the
        /// selection.
        /// </summary>
        public enum SelectStep
        {
            SELECTITEM,
            FILENAME,
            FILECOMMENT,
            QUERY,
            INTERNALSBQUERY,
            FILEANDITEM,
            BACKFILENAME,
            BACKFILECOMMENT,
            BACKSELECTITEM,
            BACKFILEANDITEM
        }

        #endregion

        #region Global Variables

        /// <summary>
        /// Starts as backup; ProcessAction rewrites it on each entry action, and the edit and query
        /// actions reuse whatever was set last.
        /// </summary>
        private EShowType m_nType = EShowType.SysBack;
        /// <summary>
        /// Full-screen page that draws the labels and dividers. Its ComponentProperty entries,
        /// keyed as "Control.Property" with string values, are the only way the Open* methods show,
        /// hide, recolour and caption those labels.
        /// </summary>
        private OpenCNC.Forms.OCBrowser OCB_SelectItem;
        /// <summary>
        /// Last checkbox to take focus; CheckedItem works on it, so a checkbox has to have taken
        /// focus before any key or click reaches CheckedItem.
        /// </summary>
        private CheckBox activeBox;
        private TextBox TextFileComment = new TextBox();
        private TextBox TextFileName = new TextBox();
        /// <summary>
        /// Filled in SelectItem order by InitComponent, so entry i is the checkbox for item i.
        /// </summary>
        private List<CheckBox> m_checkBoxList = new List<CheckBox>();
        /// <summary>
        /// Index of the focused checkbox, or -1 when none is enabled; F2 cycling and
        /// OCB_SelectItem_GotFocus start from it.
        /// </summary>
        private int m_nCurrCus = 0;
        /// <summary>
        /// True only while the checkboxes may be changed. ScreenKeyDown ignores all keys while it
        /// is false, and the file-name, comment and query steps clear it.
        /// </summary>
        private bool m_bSelectMode = true;
        /// <summary>
        /// Zip chosen for restore. SelectAllItemByZip stores it only on success, and
        /// InitialRestoreStatus and OpenFileInfo read it back.
        /// </summary>
        static private string m_strZipName = "";
        /// <summary>
        /// Per-item selection shared by every instance and by the static helpers. It stays null
        /// until On_Load allocates it with MAX_SELECTITEM entries.
        /// </summary>
        static private bool[] m_bCheckList = null;
        /// <summary>
        /// Per-item sizes read from a zip by GetFolderRecordByZip. CalculateTotalTime sums them for
        /// restore in place of on-disk sizes.
        /// </summary>
        static private long[] m_strFolderSize = null;

        #endregion

        #region Constructor

        /// <summary>
        /// CreateScreen only sets ScreenName; the checkboxes, text boxes and OCB_SelectItem are
        /// created later in InitComponent, so members that touch them depend on InitComponent
        /// having run.
        /// </summary>
        public Scr_SelectItem()
        {
            CreateScreen();
            PreLoad();
        }

        #endregion

        #region Public Functions
        /// <summary>
        /// Makes the screen fill the given panel by moving it to the origin and copying the panel's
        /// size; the panel is not made its parent here.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size     = LearnPanel.Size;
        }

        /// <summary>
        /// Records and focuses the first enabled checkbox. When all are disabled, GetFirstItem
        /// gives -1, m_nCurrCus becomes -1 and focus is left where it was.
        /// </summary>
        public override void SetChildFocus()
        {
            m_nCurrCus = GetFirstItem();
            if (m_nCurrCus > -1)
            {
                m_checkBoxList[m_nCurrCus].Focus();
            }
        }

        /// <summary>
        /// Backup file-name step: disables every checkbox, shows the path, name and extension rows,
        /// hides the comment row, and makes only the name box editable. The hint label is greyed to
        /// show that item selection is paused.
        /// </summary>
        public void OpenFileNameInfo(bool bBack)
        {
            m_bSelectMode = false;

            for (int i = 0; i < m_checkBoxList.Count; i++)
            {
                m_checkBoxList[i].Enabled = false;
            }

            OCB_SelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_FilePath.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";
            OCB_SelectItem.ComponentProperty["Lab_FilePath.Caption"] = FileDialogBox.SelectedDirPath;

            TextFileName.Visible = true;
            TextFileName.Enabled = true;
            TextFileComment.Visible = false;
            TextFileComment.Enabled = false;

            // The proposed name is the serial number, an underscore and the current date as
            // four-digit year, two-digit month and two-digit day, so a serial S1 gives S1_
            // followed by eight digits.
            int nIndex      = 0;
            DateTime dtTime = DateTime.Now;
            String strName  = Calleno.OpenCNC.Cnc.OptionProtect.SerialNo + "_" +
                              string.Format("{0:0000}", dtTime.Year) +
                              string.Format("{0:00}", dtTime.Month) +
                              string.Format("{0:00}", dtTime.Day) ;

            // nIndex is 0, the OBMETEC checkbox: when it is checked the extension label reads
            // "_SB_CRC.zip", otherwise "_MB_CRC.zip". FileNameExt returns this caption.
            if ( m_checkBoxList[nIndex].Checked )
            {
                OCB_SelectItem.ComponentProperty["Lab_FileNameExt.Caption"] = "_SB_CRC.zip";
            }
            else
            {
                OCB_SelectItem.ComponentProperty["Lab_FileNameExt.Caption"] = "_MB_CRC.zip";
            }

            // A back step keeps the name the user typed earlier instead of proposing a fresh one.
            if (!bBack)
            {
                TextFileName.Text = strName;
            }

            // BringToFront keeps the box above the full-screen OCB_SelectItem; SelectAll lets the
            // first key typed replace the whole proposed name.
            TextFileName.BringToFront();
            TextFileName.Focus();
            TextFileName.SelectAll();
        }

        /// <summary>
        /// Restore step for the chosen file. InitialItemStatus runs first so the checkboxes show
        /// what m_strZipName holds, select mode stays on, and both text boxes are shown read-only
        /// with the name and comment taken from the zip.
        /// </summary>
        public void OpenFileInfo(bool bBack)
        {
            m_bSelectMode = true;
            InitialItemStatus();

            OCB_SelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_FilePath.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_BackupConclusion.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "0,0,0";
            OCB_SelectItem.ComponentProperty["Lab_FilePath.Caption"] = FileDialogBox.SelectedDirPath;
            OCB_SelectItem.ComponentProperty["Lab_FileCommentTitle.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::Restore::FileComment");

            TextFileName.Visible = true;
            TextFileName.Enabled = false;
            TextFileComment.Visible = true;
            TextFileComment.Enabled = false;

            // A forward step clears both boxes before they are filled from the file name and zip
            // comment below; a back step starts from their old text.
            if (!bBack)
            {
                TextFileComment.Text = "";
                TextFileName.Text = "";
            }

            // The name is split into a stem and the extension label at the first "_MB_", else the
            // first "_SB_", else the last underscore; e.g. "Unit7_MB_CRC.zip" gives "Unit7" and
            // "_MB_CRC.zip". A name with no underscore, or one only at position 0, leaves the name
            // box and the extension label as they were.
            String strFileName = Tools.Disk.File.NameAndExt(FileDialogBox.SelectedFileName);
            Int32 nPos = 0;

            if ((nPos = strFileName.IndexOf("_MB_")) > -1)
            {
                TextFileName.Text            = strFileName.Substring(0, nPos);
                OCB_SelectItem.ComponentProperty["Lab_FileNameExt.Caption"] = strFileName.Substring(nPos);
            }
            else if ((nPos = strFileName.IndexOf("_SB_")) > -1)
            {
                TextFileName.Text            = strFileName.Substring(0, nPos);
                OCB_SelectItem.ComponentProperty["Lab_FileNameExt.Caption"] = strFileName.Substring(nPos);
            }
            else
            {
                nPos = strFileName.LastIndexOf("_");
                if (nPos > 0)
                {
                    TextFileName.Text            = strFileName.Substring(0, nPos);
                    OCB_SelectItem.ComponentProperty["Lab_FileNameExt.Caption"] = strFileName.Substring(nPos);
                }
            }

            TextFileName.BringToFront();
            TextFileComment.BringToFront();

            // Only the text before the first '#' is shown, since the part from '#' on holds the
            // Name=Size records that GetFolderRecordByZip parses; e.g. "Daily#Macro=512" shows
            // "Daily". Any failure reading the comment is caught and leaves the comment box as it
            // was.
            try
            {
            String strComment = Tools.ZipFunc.GetComment(m_strZipName);
            if ( strComment.ToUpper().IndexOf( "#" ) > -1 )
            {
                TextFileComment.Text = strComment.Substring(0, strComment.ToUpper().IndexOf("#"));
            }
            else
            {
                TextFileComment.Text = strComment;
            }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Backup comment step: the name box is shown read-only, the comment box is editable and
        /// focused, and the comment title comes from the backup resource key. The checkboxes'
        /// Enabled states are not touched here, so they keep whatever the previous step set.
        /// </summary>
        public void OpenFileCommentInfo(bool bBack)
        {
            m_bSelectMode = false;

            OCB_SelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_FilePath.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_BackupConclusion.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";
            OCB_SelectItem.ComponentProperty["Lab_FilePath.Caption"] = FileDialogBox.SelectedDirPath;
            OCB_SelectItem.ComponentProperty["Lab_FileCommentTitle.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::Backup::FileComment");

            TextFileName.Visible = true;
            TextFileName.Enabled = false;
            TextFileComment.Visible = true;
            TextFileComment.Enabled = true;

            // A forward step clears the comment; a back step keeps what was typed before.
            if (!bBack)
            {
                TextFileComment.Text = "";
            }

            TextFileComment.BringToFront();
            TextFileComment.Focus();

        }

        /// <summary>
        /// Confirmation view: every checkbox is disabled, both text boxes are read-only, and the
        /// tips, time estimate and conclusion rows are shown. The path caption is not rewritten
        /// here, so it keeps the value from the earlier step.
        /// </summary>
        public void OpenQueryInfo()
        {
            m_bSelectMode = false;

            for (int i = 0; i < m_checkBoxList.Count; i++)
            {
                m_checkBoxList[i].Enabled = false;
            }

            OCB_SelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FilePath.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_BackupConclusion.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";

            TextFileName.Visible = true;
            TextFileName.Enabled = false;
            TextFileComment.Visible = true;
            TextFileComment.Enabled = false;

            // The conclusion text asks about backup or restore according to m_nType.
            if (m_nType == EShowType.SysBack)
            {
                OCB_SelectItem.ComponentProperty["Lab_BackupConclusion.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::QueryBackup");
            }
            else
            {
                OCB_SelectItem.ComponentProperty["Lab_BackupConclusion.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::QueryRestore");
            }
            // The estimate uses the checkboxes' Checked states, which disabling above does not
            // change.
            CalculateTotalTime();
        }

        /// <summary>
        /// Variant of OpenQueryInfo used after the backup dialog when SB.isInternalDisk is true:
        /// the extension label is hidden, the path caption and backup comment title are set, and
        /// the comment box is cleared.
        /// </summary>
        public void OpenSBQueryInfo()
        {
            m_bSelectMode = false;

            for (int i = 0; i < m_checkBoxList.Count; i++)
            {
                m_checkBoxList[i].Enabled = false;
            }

            OCB_SelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FilePath.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_BackupConclusion.Visible"] = "True";
            OCB_SelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";
            OCB_SelectItem.ComponentProperty["Lab_FilePath.Caption"] = FileDialogBox.SelectedDirPath;
            OCB_SelectItem.ComponentProperty["Lab_FileCommentTitle.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::Backup::FileComment");

            TextFileName.Visible = true;
            TextFileName.Enabled = false;
            TextFileComment.Visible = true;
            TextFileComment.Enabled = false;

            // The name box shows the fixed "SB_CRC.zip" only when SB.isInternalDisk is true;
            // otherwise it keeps its earlier text.
            if (SB.isInternalDisk)
            {
                TextFileName.Text = "SB_CRC.zip";
            }
            TextFileComment.Text = "";

            if (m_nType == EShowType.SysBack)
            {
                OCB_SelectItem.ComponentProperty["Lab_BackupConclusion.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::QueryBackup");
            }
            else
            {
                OCB_SelectItem.ComponentProperty["Lab_BackupConclusion.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::QueryRestore");
            }
            CalculateTotalTime();
        }

        /// <summary>
        /// Returns to item selection and hides every file, comment and query row. select mode is
        /// turned on only at the end, after the checkboxes have been refreshed.
        /// </summary>
        public void CloseFileInfo(bool bBack)
        {
            // A forward call resets the stored selection to every item from index 1 on checked and
            // index 0 unchecked; a back call keeps m_bCheckList as the user left it.
            if (!bBack)
            {
                for (int i = 1; i < m_checkBoxList.Count; i++)
                {
                    m_bCheckList[i] = true;
                }

                m_bCheckList[0] = false;
            }

            // Pushes the stored selection onto the checkboxes, filtered by what is available for
            // the current m_nType.
            InitialItemStatus();

            OCB_SelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_FilePath.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_BackupConclusion.Visible"] = "False";
            OCB_SelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "0,0,0";

            TextFileName.Visible = false;
            TextFileComment.Visible = false;

            m_bSelectMode = true;
        }

        /// <summary>
        /// Decides for each item whether there is anything to back up, matching items by their
        /// GetItemString caption, so changing those strings breaks these checks. Available items
        /// are enabled and take their checked state from m_bCheckList; unavailable ones are
        /// disabled and unchecked, while m_bCheckList itself is not written here.
        /// </summary>
        private void InitialBackupStatus(bool IsTCPMode)
        {
            for (int i = 0; i < m_checkBoxList.Count; i++)
            {
                String strCaption = GetItemString(i, "None");
                bool bExist = true;

                if (strCaption == "OpLog File")
                {
                    // Cnc.OPLogFlush is called before the existence test. In TCP mode the test
                    // goes through OcApiTCP.TCPFileExists, otherwise through File.Exists on the
                    // local path.
                    Cnc.OPLogFlush();
                    if (IsTCPMode)
                    {
                        if (!OcApiTCP.TCPFileExists(Paths.Dir.User + "\\OPLog.0"))
                        {
                            bExist = false;
                        }

                    }
                    else if (!File.Exists(Paths.Dir.User + "\\OPLog.0"))
                    {
                        bExist = false;
                    }

                }

                // Driver parameters count only while Machine.SerialServo.isConnect is true.
                if (strCaption == "Driver Parameter" && !Machine.SerialServo.isConnect)
                {
                    bExist = false;
                }

                // Only DataLog0.dat is tested, and this check does not consult the TCP flag.
                if (strCaption == "DataLog File" && !File.Exists(Paths.Dir.User + "\\DataLog0.dat"))
                {
                    bExist = false;
                }

                // SPLCA and ECam items need both the machine feature flag and their data file in
                // Paths.Dir.Param; either missing disables the item.
                if (strCaption == "SPLCA Data")
                {
                    if ( !Machine.isEnableSerialPLCAxis )
                    {
                        bExist = false;
                    }
                    else if (!File.Exists(Paths.Dir.Param + "\\SerialParam.dat"))
                    {
                        bExist = false;
                    }
                }

                if (strCaption == "ECam Data")
                {
                    if ( !Machine.isEnableECam )
                    {
                        bExist = false;
                    }
                    else if (!File.Exists(Paths.Dir.Param + "\\ECam.xml"))
                    {
                        bExist = false;
                    }
                }

                // OCRes counts as present only when the maker resource folder reports a size of at
                // least 1.
                if (strCaption == "OCRes")
                {
                    if (Tools.Disk.Dir.GetSize(Paths.Res.Maker.Root) < 1)
                    {
                        bExist = false;
                    }
                }

                if (!bExist)
                {
                    m_checkBoxList[i].Enabled = false;
                    m_checkBoxList[i].Checked = false;
                }
                else
                {
                    m_checkBoxList[i].Enabled = true;
                    m_checkBoxList[i].Checked = m_bCheckList[i];
                }
            }
        }

        /// <summary>
        /// For restore, enables only items the chosen zip holds. When SB.Type is SB_Install every
        /// checkbox is disabled but still mirrors m_bCheckList.
        /// </summary>
        private void InitialRestoreStatus(bool IsTCPMode)
        {
            if (SB.Type != SB.SBType.SB_Install)
            {
                // A null result means the zip could not be read; the method then returns early and
                // the checkboxes keep whatever state they had.
                bool[] bResult = GetFolderRecordByZip(m_strZipName);

                if(bResult == null)
                {
                    return;
                }

                for (int i = 0; i < m_checkBoxList.Count; i++)
                {
                    String strCaption = GetItemString(i, "None");
                    // OpLog, History Alarm, ObmeTec and DataLog are never offered for restore:
                    // they end unchecked and disabled whatever the zip holds. Every other item is
                    // enabled when the zip has it and takes its checked state from m_bCheckList
                    // even when disabled.
                    if (strCaption != "OpLog File" &&
                        strCaption != "History Alarm" &&
                        strCaption != "ObmeTec" &&
                        strCaption != "DataLog File")
                    {
                        m_checkBoxList[i].Enabled = bResult[i];
                        m_checkBoxList[i].Checked = m_bCheckList[i];
                    }
                    else
                    {
                        m_checkBoxList[i].Checked = false;
                        m_checkBoxList[i].Enabled = false;
                    }
                    // These hardware checks run after the zip check and can only turn items off,
                    // never on.
                    if (strCaption == "Driver Parameter" && !Machine.SerialServo.isConnect)
                    {
                        m_checkBoxList[i].Checked = false;
                        m_checkBoxList[i].Enabled = false;
                    }

                    if (strCaption == "SPLCA Data" && !Machine.isEnableSerialPLCAxis)
                    {
                        m_checkBoxList[i].Checked = false;
                        m_checkBoxList[i].Enabled = false;
                    }

                    if (strCaption == "ECam Data" && !Machine.isEnableECam)
                    {
                        m_checkBoxList[i].Checked = false;
                        m_checkBoxList[i].Enabled = false;
                    }
                }
                // Select All at index 1 is enabled whatever the zip holds and whatever the checks
                // above decided.
                m_checkBoxList[1].Enabled = true;
            }
            else
            {
                for (int i = 0; i < m_checkBoxList.Count; i++)
                {
                    m_checkBoxList[i].Enabled = false;
                    m_checkBoxList[i].Checked = m_bCheckList[i];
                }
            }
        }

        /// <summary>
        /// Resolves TCP mode once and passes it to the backup or restore routine chosen by m_nType.
        /// It is called from On_Load, OpenFileInfo, CloseFileInfo and SelectAllAndSave, and each
        /// call rewrites checkbox Enabled and Checked.
        /// </summary>
        public void InitialItemStatus()
        {
            bool IsTCPMode = false;

            if (OcApiTCP.IsTCPMode())
            {
                IsTCPMode = true;
            }

            //BackupProcess
            if (m_nType == EShowType.SysBack)
            {
                InitialBackupStatus(IsTCPMode);
            }
            //RestoreProcess
            else if (m_nType == EShowType.SysRestr)
            {
                InitialRestoreStatus(IsTCPMode);
            }
        }

        #endregion

        #region InitScreen

        private void CreateScreen()
        {
            ScreenName = "Scr_SelectItem";
        }

        /// <summary>
        /// Builds the controls once: one checkbox per SelectItem in enum order, the two text boxes,
        /// then OCB_SelectItem, and last On_Load, which needs OCB_SelectItem to exist.
        /// </summary>
        public override void InitComponent()
        {
            if (!isLoaded)
            {
                SuspendLayout();
                ClientSize = ReLayout.Size(800, 470);

                // nRowList is the number of 30-unit rows that fit below a 300-unit band; with
                // VStretch 1 it is (470 - 300) / 30 = 5, so each column holds 6 items.
                int nRowList   = (ClientSize.Height - (int)(300 * ReLayout.VStretch)) / (int)(30 * ReLayout.VStretch);
                int nColumnRow = 0;
                for (int i = 0; i < (int)SelectItem.MAX_SELECTITEM; ++i)
                {
                    String strResmap = GetItemResmap(i);

                    // An empty resource lookup falls back to the fixed English caption from
                    // GetItemString.
                    if (strResmap != null && strResmap.Length == 0)
                    {
                        strResmap = GetItemString(i, "");
                    }

                    CheckBox myCheckBox = new CheckBox();
                    myCheckBox.Text     = strResmap;

                    // OBMETEC and ALLSELECT sit on fixed rows at the top. Every other item flows
                    // down columns of nRowList + 1 rows, 160 units wide, from y 125 in steps of
                    // 25. With 6 rows, nColumnRow 7 lands at x 170, y 150, and the 13 remaining
                    // items fill three columns. These are layout units before ReLayout scaling.
                    switch ((SelectItem)i)
                    {
                        case SelectItem.OBMETEC:
                            {
                                // SB
                                myCheckBox.Location = ReLayout.Point(10, 60);
                                break;
                            }
                        case SelectItem.ALLSELECT:
                            {
                                // All Select
                                myCheckBox.Location = ReLayout.Point(10, 100);
                                break;
                            } 
                        default:
                            {
                                myCheckBox.Location = ReLayout.Point(10 + 160 * (nColumnRow / (nRowList + 1)), 125 + 25 * (nColumnRow % (nRowList + 1)));
                                ++nColumnRow;
                            } break;
                    }

                    myCheckBox.Size    = ReLayout.Size(160, 25);
                    myCheckBox.Font    = new Font(MMIConfig.DefAppFontType, 14.0f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
                    myCheckBox.Enabled  = true;
                    // TabStop is off; the screen moves focus between checkboxes itself, through F2
                    // in ScreenKeyDown and in OCB_SelectItem_GotFocus.
                    myCheckBox.TabStop  = false;
                    myCheckBox.GotFocus  += new EventHandler(CheckBox_GotFocus);
                    myCheckBox.LostFocus += new EventHandler(CheckBox_LostFocus);
                    myCheckBox.Click     += new EventHandler(CheckBox_Click);
                    m_checkBoxList.Add(myCheckBox);
                    // Controls.Add reads m_checkBoxList[i] just after the Add call, which holds
                    // because items are added in index order. The font set next replaces the one
                    // set above, with its point size truncated to a whole number.
                    Controls.Add(m_checkBoxList[i]);
                    m_checkBoxList[i].Font = new Font(MMIConfig.DefAppFontType, (int)(12.0f * MMIConfig.ScreenStretch), FontStyle.Regular);
                }
                    // Text Box - File Name
                    TextFileName.Font           = new Font(MMIConfig.DefAppFontType, 12.0f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
                    TextFileName.Size           = ReLayout.Size(247, 25);
                    TextFileName.Location       = ReLayout.Point(533, 69);
                    TextFileName.Text           = "";
                    TextFileName.Visible        = false;
                    // FileName_KeyUp is hooked to KeyDown despite its name. The Location and Size
                    // set here are replaced in On_Load by the page's Lab_TextFileName values.
                    TextFileName.KeyDown       += new KeyEventHandler(FileName_KeyUp);

                    Controls.Add(TextFileName);

                    // Text Box - File Comment
                    TextFileComment.Font       = new Font(MMIConfig.DefAppFontType, 12.0f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
                    TextFileComment.Size       = ReLayout.Size(247, 25);
                    TextFileComment.Location   = ReLayout.Point(533, ClientSize.Height - 214);
                    TextFileComment.Text       = "";
                    TextFileComment.Visible    = false;
                    // Comments are capped at 30 characters.
                    TextFileComment.MaxLength  = 30;
                    TextFileComment.KeyDown   +=new KeyEventHandler(FileComment_KeyUp);
                    
                    Controls.Add(TextFileComment);

                    // OCB_SelectItem
                    OCB_SelectItem                             = new Calleno.OpenCNC.Forms.OCBrowser();
                    OCB_SelectItem.HStretch                    = ReLayout.HStretch;
                    OCB_SelectItem.VStretch                    = ReLayout.VStretch;
                    OCB_SelectItem.Location                    = new Point(0, 0);
                    OCB_SelectItem.Size                        = new Size(Width, Height);
                    
                    OCB_SelectItem.BorderStyle                 = BorderStyle.None;
                    
                    // When the browser takes focus, OCB_SelectItem_GotFocus hands it back to a
                    // checkbox.
                    OCB_SelectItem.GotFocus                   += new EventHandler(OCB_SelectItem_GotFocus);
                    OCB_SelectItem.RefreshEnabled              = false;
                    Controls.Add(OCB_SelectItem);
                ResumeLayout(false);
                // On_Load is called directly so the page, the arrays and the text box placement
                // are ready before the screen is first shown.
                On_Load(this, null);
            }
        }

        /// <summary>
        /// Loads the page, then resets per-item state: every size to 0 and every selection to true,
        /// so each load starts with all items chosen. It then places the two text boxes from the
        /// page's geometry and applies InitialItemStatus.
        /// </summary>
        public override void On_Load(object sender, EventArgs e)
        {
            // LoadPage has to come before the ComponentProperty reads below, which take their
            // geometry from this page.
            OCB_SelectItem.LoadPage(Paths.Res.RePath(@"\Common\AppData\BK_RT_Conclusion.xml"), true);

            int nTotal = (int)SelectItem.MAX_SELECTITEM;
            m_strFolderSize = new long[nTotal];
            m_bCheckList = new bool[nTotal];
            for (int i = 0; i < nTotal; i++)
            {
                m_strFolderSize[i] = 0;
                m_bCheckList[i] = true;
            }

            if (TextFileName != null)
            {
                string strTop = OCB_SelectItem.ComponentProperty["Lab_TextFileName.Top"];
                string strLeft = OCB_SelectItem.ComponentProperty["Lab_TextFileName.Left"];
                string strWidth = OCB_SelectItem.ComponentProperty["Lab_TextFileName.Width"];
                string strHeight = OCB_SelectItem.ComponentProperty["Lab_TextFileName.Height"];

                int nTop    = 0;
                int nLeft   = 0;
                int nWidth  = 0;
                int nHeight = 0;
                // An empty property leaves its value at 0, so a page without these entries gives a
                // zero-size box at the origin.
                if (strTop.Length != 0)
                {
                    nTop = Utility.FastIntParse(strTop);
                }
                if (strLeft.Length != 0)
                {
                    nLeft =  Utility.FastIntParse(strLeft);
                }
                if (strWidth.Length != 0)
                {
                    nWidth  =Utility.FastIntParse(strWidth);
                }
                if (strHeight.Length != 0)
                {
                    nHeight = Utility.FastIntParse(strHeight);
                }

                // These page values are applied without ReLayout scaling and override the
                // placement set in InitComponent.
                this.TextFileName.Location = new Point(nLeft, nTop);
                this.TextFileName.Size     = new Size(nWidth, nHeight);
            }

            if (TextFileComment != null)
            {
                string strTop = OCB_SelectItem.ComponentProperty["Lab_TextFileComment.Top"];
                string strLeft = OCB_SelectItem.ComponentProperty["Lab_TextFileComment.Left"];
                string strWidth = OCB_SelectItem.ComponentProperty["Lab_TextFileComment.Width"];
                string strHeight = OCB_SelectItem.ComponentProperty["Lab_TextFileComment.Height"];

                int nTop    = 0;
                int nLeft   = 0;
                int nWidth  = 0;
                int nHeight = 0;
                if (strTop.Length != 0)
                {
                    nTop = Utility.FastIntParse(strTop);
                }
                if (strLeft.Length != 0)
                {
                    nLeft = Utility.FastIntParse(strLeft);
                }
                if (strWidth.Length != 0)
                {
                    nWidth = Utility.FastIntParse(strWidth);
                }
                if (strHeight.Length != 0)
                {
                    nHeight = Utility.FastIntParse(strHeight);
                }

                // Same placement rule as the name box, using the Lab_TextFileComment entries.
                this.TextFileComment.Location = new Point(nLeft, nTop);
                this.TextFileComment.Size = new Size(nWidth, nHeight);
            }

            InitialItemStatus();
        }

        /// <summary>
        /// Sets only the title caption, choosing the backup or restore resource from m_nType.
        /// </summary>
        public override void On_Show( object sender, ActionEventArgs e)
        {
            if (m_nType == EShowType.SysBack)
            {
                OCB_SelectItem.ComponentProperty["Lab_TextTitle.Caption"] = ResMap.Lookup("MMI::Backup::BackupTitle");
            }
            else
            {
                OCB_SelectItem.ComponentProperty["Lab_TextTitle.Caption"] = ResMap.Lookup("MMI::Restore::RestoreTitle");
            }
        }

        #endregion

        #region Screen Behavior
        /// <summary>
        /// Brings this screen forward in place of ActivePanel, shows it, then maps the step to one
        /// Open* or CloseFileInfo call. BACKSELECTITEM keeps the selection, while SELECTITEM and
        /// any step not listed reset it through CloseFileInfo(false).
        /// </summary>
        private void DoShowSelectItem(SelectStep tStepInfo)
        {
            // ActivePanel is hidden and then cleared, so a second call skips this block.
            if( ActivePanel != null )
            {
                setScreenHide(ActivePanel);
                setScreenFront(this);
                ActivePanel = null;
            }

            DoShow(this);
            if (tStepInfo == SelectStep.FILENAME)
            {
                OpenFileNameInfo(false);
            }
            else if (tStepInfo == SelectStep.FILECOMMENT)
            {
                OpenFileCommentInfo(false);
            }
            else if (tStepInfo == SelectStep.QUERY)
            {
                OpenQueryInfo();
            }
            else if (tStepInfo == SelectStep.INTERNALSBQUERY)
            {
                OpenSBQueryInfo();
            }
            else if (tStepInfo == SelectStep.FILEANDITEM)
            {
                 OpenFileInfo(false);
            }
            else if (tStepInfo == SelectStep.BACKSELECTITEM)
            {
                 CloseFileInfo(true);
            }
            else if (tStepInfo == SelectStep.BACKFILENAME)
            {
                OpenFileNameInfo(true);
            }
            else if (tStepInfo == SelectStep.BACKFILECOMMENT)
            {
                OpenFileCommentInfo(true);
            }
            else if ( tStepInfo == SelectStep.BACKFILEANDITEM)
            {
                OpenFileInfo(true);
            }
            else
            {
                CloseFileInfo(false);
            }
        }

        /// <summary>
        /// Dispatches the screen's action strings; a null argument is ignored. Each entry action
        /// sets m_nType before DoShowSelectItem, because the Open* methods, InitialItemStatus and
        /// the hints branch on it, while the edit and query actions keep the current type.
        /// </summary>
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            if ( e == null )
            {
                return;
            }

            DialogResult ret = DialogResult.OK;

            switch (e.Action)
            {
                // Fresh backup entry: resets the selection to its default and focuses the first
                // enabled checkbox.
                case "DoShowSelectItem":
                    {
                        m_nType = EShowType.SysBack;
                        DoShowSelectItem(SelectStep.SELECTITEM);
                        SetChildFocus();
                    }
                    break;
                case "DoShowBackSelectItem":
                    {
                        m_nType = EShowType.SysBack;
                        DoShowSelectItem(SelectStep.BACKSELECTITEM);
                        SetChildFocus();
                    }
                    break;
                // Restore entry shows the zip's name, comment and items; it relies on m_strZipName
                // already naming the zip, as SelectAllItemByZip sets it.
                case "DoRestoreFileLoc":
                    {
                        m_nType = EShowType.SysRestr;
                        DoShowSelectItem(SelectStep.FILEANDITEM);
                        SetChildFocus();
                    }
                    break;
                // Choosing a backup location needs at least one selected slot in m_bCheckList,
                // else a message is shown. Select mode is off while the file dialog is open; on OK
                // the flow goes to the internal-disk query when SB.isInternalDisk is true and to
                // the file-name step otherwise, and on cancel select mode is restored.
                case "DoSelectBackupLoc":
                    {
                        if (CheckExistItem())
                        {
                            m_bSelectMode = false;

                            FileDialogBox.RaiseEvent += new DoBrowserActionEventHandler(RaiseBrowserAction);
                            ret = FileDialogBox.ShowBackup(ResMap.Lookup("MMI::Backup::MsgTitle"),
                                                           MMIApi.GetParamExternalDevice(),
                                                           string.Empty,
                                                           string.Empty);
                            if (ret == DialogResult.OK)
                            {
                                if (SB.isInternalDisk)
                                {
                                    CustomApi.Fbr_FunctionKey.LinkTo("SelectItem_InsternalSB");
                                    DoShowSelectItem(SelectStep.INTERNALSBQUERY);
                                }
                                else
                                {
                                    CustomApi.Fbr_FunctionKey.LinkTo("SelectItem_FileName");
                                    DoShowSelectItem(SelectStep.FILENAME);
                                }
                            }
                            else
                            {
                                m_bSelectMode = true;
                            }
                            SetChildFocus();
                        }
                        else
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Backup::EmptyItem"), ResMap.Lookup("MMI::Backup::MsgTitle"));
                        }
                    }
                    break;
                // Returns to the name step and keeps the name typed earlier.
                case "DoEditFileName":
                    {
                        DoShowSelectItem(SelectStep.BACKFILENAME);
                    }
                    break;
                // Moves forward to the comment step, clearing the comment box.
                case "DoEditFileCommit":
                    {
                        DoShowSelectItem(SelectStep.FILECOMMENT);
                    }
                    break;
                case "DoBackEditFileCommit":
                    {
                        DoShowSelectItem(SelectStep.BACKFILECOMMENT);
                    }
                    break;
                // Leaves the name step for item selection while keeping the current selection.
                case "DoExitEditFileName":
                    {
                        DoShowSelectItem(SelectStep.BACKSELECTITEM);
                        SetChildFocus();
                    }
                    break;
                // For backup the query step always opens; for restore it needs at least one
                // selected slot, else a message is shown and the function keys are relinked to the
                // restore set.
                case "DoQueryTips":
                    {
                         if (CheckExistItem() || m_nType != EShowType.SysRestr)
                        {
                            DoShowSelectItem(SelectStep.QUERY);
                        }
                        else
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Restore::EmptyItem"), ResMap.Lookup("MMI::Restore::MsgTitle"));
                            CustomApi.Fbr_FunctionKey.LinkTo("SelectItem_Restore");
                        }
                    }
                    break;
                case "DoBackRestoreSelect":
                    {
                        DoShowSelectItem(SelectStep.BACKFILEANDITEM);
                        SetChildFocus();
                    }
                    break;
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// True when any m_bCheckList slot is set, including index 0 and the Select All slot at
        /// index 1; e.g. a list with only index 1 set still returns true.
        /// </summary>
        private bool CheckExistItem()
        {
            for (int i = 0; i < m_bCheckList.Length; ++i)
            {
                bool bSelect = m_bCheckList[i];
                if (bSelect)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prepares the selection for restoring strZipName and returns whether it is usable. A name
        /// without "SB_" anywhere in it goes through GetFolderRecordByZip: false when that fails or
        /// finds no item, otherwise each slot follows presence and Select All is set. A name
        /// containing "SB_" selects index 0 only. m_strZipName is stored only on success, and
        /// m_bCheckList has to be allocated by On_Load first.
        /// </summary>
        public static bool SelectAllItemByZip(String strZipName)
        {
            if (strZipName.IndexOf("SB_") == -1)
            {
                bool[] bResult = GetFolderRecordByZip(strZipName);
                if (bResult == null)
                {
                    return false;
                }

                bool bTotalItem = false;
                for (int i = 0; i < bResult.Length; ++i)
                {
                    bool bItem = bResult[i];
                    if (bItem)
                    {
                        bTotalItem = true;
                        break;
                    }
                }

                if (!bTotalItem)
                {
                    return false;
                }

                for (int i = 0; i < (int)SelectItem.MAX_SELECTITEM; ++i)
                {
                    String strResmap = GetItemString((int)i, "");
                    // Every index below MAX_SELECTITEM has a caption, so this test passes for all
                    // of them.
                    if (strResmap.Length != 0)
                    {
                        if (!bResult[i] && (int)SelectItem.ALLSELECT != i)
                        {
                            m_bCheckList[i] = false;
                        }
                        else
                        {
                            m_bCheckList[i] = true;
                        }
                    }
                }

                m_strZipName = strZipName;
            }
            else
            {
                m_bCheckList[0] = true;
                for (int i = 1; i < (int)SelectItem.MAX_SELECTITEM; ++i)
                {
                    m_bCheckList[i] = false;
                }

                m_strZipName = strZipName;
            }
            return true;
        }

        /// <summary>
        /// Returns a per-item presence array for a zip and, as a side effect, writes sizes into
        /// m_strFolderSize, which On_Load has to have allocated. A name without a .zip extension
        /// returns an all-false array; read errors and a zip with no directory list return null.
        /// </summary>
        private static bool[] GetFolderRecordByZip(String strZipName)
        {
            int nTotal = (int)SelectItem.MAX_SELECTITEM;
            bool[] bResult = new bool[nTotal];

            String[] strDir= null;

            for (int i = 0; i < nTotal; ++i)
            {
                bResult[i] = false;
            }

            if( Tools.Disk.File.ExtEqu(strZipName, ".zip") )
            {
                String strComment = null;
                try
                {
                    strComment = Tools.ZipFunc.GetComment(strZipName);

                    // With a '#' in the comment, records are read from the first '#' on:
                    // "Daily#Parameter=2048#Macro=512" splits into "", "Parameter=2048" and
                    // "Macro=512", so PARAMETER gets 2048, MACRO gets 512 and both are marked
                    // present. A token without '=' or with a non-numeric size throws, and the
                    // method returns null.
                    if (strComment.ToUpper().IndexOf("#") > -1)
                    {
                        strComment = strComment.Substring(strComment.ToUpper().IndexOf("#"));
                        foreach (String strItem in strComment.Split('#'))
                        {
                            if (strItem.Length != 0)
                            {
                                int nTemp                  = GetItemIndex(strItem.Substring(0, strItem.IndexOf("=")));
                                // Unknown names map to OBMETEC through GetItemIndex's
                                // default, so their sizes pile into slot 0.
                                m_strFolderSize[nTemp]     = Convert.ToInt64(strItem.Substring(strItem.IndexOf("=") + 1));
                                bResult[nTemp]             = true;
                            }
                        }
                    }
                    else
                    {
                        // Without records in the comment, the zip's folder list is read instead,
                        // and each folder name is mapped to an item.
                        if (Tools.Disk.File.ExtEqu(strZipName, ".zip"))
                        {
                            int nIndex = 0;
                            List<ZipBox.FolderSizeInfo> strTemp = ZipBox.fetchZipDirList(strZipName);

                            if (strTemp != null && strTemp.Count > 0)
                            {
                                strDir = new string[strTemp.Count];
                                for (int i = 0; i < strTemp.Count; ++i)
                                {
                                    ZipBox.FolderSizeInfo strSizeTemp = (ZipBox.FolderSizeInfo)strTemp[i];
                                    strDir[nIndex] = strSizeTemp.Name;
                                    m_strFolderSize[nIndex] = strSizeTemp.FolderSize;
                                    ++nIndex;
                                }
                            }
                        }

                        // No folder list means null, which every caller here treats as failure.
                        if (strDir == null)
                        {
                            return null;
                        }

                        for (int i = 0; i < nTotal; ++i)
                        {
                            bResult[i] = false;
                        }

                        for (int i = 0; i < strDir.Length; ++i)
                        {
                            String strItem = strDir[i];
                            // Folder names go through GetItemIndex, so "Ladder" marks PLC and
                            // "Plugin" marks OCRES; unrecognised names mark OBMETEC.
                            int nIndex = GetItemIndex(strItem);
                            bResult[nIndex] = true;
                        }
                    }
                }
                catch(Exception)
                {
                    return null;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Sets the background to mid grey on each resize; CheckBox_LostFocus copies this colour
        /// back onto a checkbox to remove its gold highlight.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            this.BackColor = Color.FromArgb(192, 192, 192);
            base.OnResize(e);
        }

        #endregion

        #region Key Events
        /// <summary>
        /// Acts only in select mode. F1 stores the checkbox states, Return, Space and F3 change the
        /// focused item through CheckedItem, and F2 moves focus to the next enabled checkbox.
        /// </summary>
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            if( m_bSelectMode == true )
            {
                switch (e.KeyCode)
                {
                    case Keys.F1:
                        Btn_OK_Click();
                        break;

                    case Keys.Return:
                    case Keys.Space:
                    case Keys.F3:
                        // Item content must check in SelectMode;
                        if (m_bSelectMode)
                        {
                            CheckedItem(e.KeyCode, false);
                        }
                        break;

                    // F2 searches forward from m_nCurrCus + 1 with wrap-around: with 15 items and
                    // m_nCurrCus 14, the first candidate is 0. If no other box is enabled, the
                    // last candidate is m_nCurrCus itself; with m_nCurrCus -1 the search starts at
                    // 0.
                    case Keys.F2:
                        {
                            for (int i = 0; i < (int)SelectItem.MAX_SELECTITEM; ++i)
                            {
                                int nItem = i + m_nCurrCus + 1;
                                if (nItem >= (int)SelectItem.MAX_SELECTITEM)
                                {
                                    nItem = i + m_nCurrCus + 1 - (int)SelectItem.MAX_SELECTITEM;
                                }

                                if (m_checkBoxList[nItem].Enabled)
                                {
                                    m_checkBoxList[nItem].Focus();
                                    break;
                                }
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Enter in the name box moves on to the comment step through the same action path as the
        /// function keys, then relinks the function keys for that step.
        /// </summary>
        private void FileName_KeyUp(object sender, KeyEventArgs e)
        {
            if( e.KeyCode == Keys.Return )
            {
                RaiseBrowserAction(this, new ActionEventArgs("DoEditFileCommit"));
                CustomApi.Fbr_FunctionKey.LinkTo("SelectItem_FileComment");
            }
        }

        /// <summary>
        /// Enter in the comment box asks for the query step, which in restore mode also checks for
        /// a selection, then relinks the function keys.
        /// </summary>
        private void FileComment_KeyUp(object sender, KeyEventArgs e)
        {
            if( e.KeyCode == Keys.Return )
            {
                RaiseBrowserAction(this,new ActionEventArgs("DoQueryTips"));
                CustomApi.Fbr_FunctionKey.LinkTo("SelectItem_BackupCompelete");
            }
        }

        #endregion

        #region OCBrowser_Ctrl

        /// <summary>
        /// Copies each checkbox's Checked into m_bCheckList, which is what CheckExistItem,
        /// GetSelectItemList and GetRestoreItemDirList see. Changes made with Return, Space or F3
        /// stay on screen only until this runs through F1, a mouse click or SelectAllAndSave.
        /// </summary>
        private void Btn_OK_Click()
        {
            for (int i = 0; i < m_checkBoxList.Count; i++ )
            {
                 m_bCheckList[i] = m_checkBoxList[i].Checked;
            }
        }

        /// <summary>
        /// A mouse click runs the same rules as Space with isMouseClick set, then stores the result
        /// at once.
        /// </summary>
        private void CheckBox_Click(object sender, EventArgs e)
        {
            CheckedItem(Keys.Space, true);
            Btn_OK_Click();
        }

        /// <summary>
        /// The focused box turns gold and its index becomes m_nCurrCus; the hint label then shows
        /// the backup or restore hint for that item.
        /// </summary>
        private void CheckBox_GotFocus(object sender, EventArgs e)
        {
            if (sender.GetType().Name != "CheckBox")
            {
                return;
            }

            activeBox = (CheckBox)sender;
            activeBox.BackColor = Color.Gold;

            for (int i = 0; i < m_checkBoxList.Count; i++)
            {
                if (activeBox == m_checkBoxList[i])
                {
                    m_nCurrCus = i;
                    break;
                }
            }

            if (m_nType == EShowType.SysBack)
            {
                OCB_SelectItem.ComponentProperty["Lab_ItemHint.Caption"] = GetItemHintBackupResmap(m_nCurrCus);
            }
            else
            {
                OCB_SelectItem.ComponentProperty["Lab_ItemHint.Caption"] = GetItemHintRestoreResmap(m_nCurrCus);
            }
        }

        /// <summary>
        /// Undoes the gold highlight by restoring the screen's own background colour.
        /// </summary>
        private void CheckBox_LostFocus(object sender, EventArgs e)
        {
            if (sender.GetType().Name != "CheckBox")
            {
                return;
            }

            ((CheckBox)sender).BackColor = this.BackColor;
        }

        /// <summary>
        /// When the browser takes focus, focus goes back to a checkbox: from the last enabled item
        /// to the first, from the first to the last, and otherwise to the current one. Nothing is
        /// focused when no checkbox is enabled.
        /// </summary>
        private void OCB_SelectItem_GotFocus(object sender, EventArgs e)
        {
            if (m_nCurrCus == GetLastItem())
            {
                m_nCurrCus = GetFirstItem();
            }
            else if (m_nCurrCus == GetFirstItem())
            {
                m_nCurrCus = GetLastItem();
            }

            if (m_nCurrCus > -1)
            {
                m_checkBoxList[m_nCurrCus].Focus();
            }
        }

        /// <summary>
        /// Index of the lowest enabled checkbox, or -1 when none is enabled.
        /// </summary>
        private int GetFirstItem()
        {
            for (int i = 0; i < m_checkBoxList.Count; ++i)
            {
                if (m_checkBoxList[i].Enabled)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Index of the highest enabled checkbox, or -1 when none is enabled.
        /// </summary>
        private int GetLastItem()
        {
            for (int i = m_checkBoxList.Count - 1; i > -1; --i)
            {
                if (m_checkBoxList[i].Enabled)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Sums the sizes of the checked items, taking zip sizes from m_strFolderSize for restore
        /// and on-disk sizes from GetItemnNeedSize for backup, and writes three whole-minute
        /// estimates to Lab_TotalTimeHint.
        /// </summary>
        public void CalculateTotalTime()
        {
            String strTime500 = "";
            String strTime1k  = "";

            long   lItemSize  = 0;
            for (int i = 0; i < m_checkBoxList.Count; ++i)
            {
                if (m_checkBoxList[i].Checked)
                {
                    if (m_nType == EShowType.SysRestr)
                    {
                        lItemSize += m_strFolderSize[i];
                    }
                    else
                    {
                        lItemSize += (long)GetItemnNeedSize(i);
                    }
                }
            }


            String strTimeFlash;

            // Each estimate shows "< 1" below its own threshold and otherwise an integer division
            // of the total; e.g. 48 MiB gives 48 / 16 = 3 for Flash, 48 / 12 = 4 for CF III and 48
            // for CF II.
            if (lItemSize / (4 * 1024 * 1024) < 1)
            {
                strTimeFlash = "< 1";
            }
            else
            {
                long lTime = lItemSize / (4 * 4 * 1024 * 1024);
                strTimeFlash = lTime.ToString();
            }

            if (lItemSize / (2 * 1024 * 1024) < 1)
            {
                strTime1k = "< 1";
            }
            else
            {
                long lTime = lItemSize / (4 * 3 * 1024 * 1024);

                strTime1k = lTime.ToString();
            }

            if (lItemSize / (1024 * 1024) < 1)
            {
                strTime500 = "< 1";
            }
            else
            {
                long lTime = lItemSize / (1024 * 1024);

                strTime500 = lTime.ToString();
            }

            OCB_SelectItem.ComponentProperty["Lab_TotalTimeHint.Caption"] = ("Flash " + ResMap.Lookup("MMI::Common::Spend") + strTimeFlash + ResMap.Lookup("MMI::Common::Minute") +
                                                                             "\nCF III " + ResMap.Lookup("MMI::Common::Spend") + strTime1k + ResMap.Lookup("MMI::Common::Minute") +
                                                                             "\nCF II " + ResMap.Lookup("MMI::Common::Spend") + strTime500 + ResMap.Lookup("MMI::Common::Minute") + "\n");
        }

        /// <summary>
        /// Selects every item except index 0, reapplies availability with InitialItemStatus and
        /// stores the resulting checkbox states. In backup mode that leaves unavailable items
        /// unchecked in m_bCheckList.
        /// </summary>
        public void SelectAllAndSave(object sender,EventArgs e)
        {
            m_bCheckList[0] = false;

            for (int i = 1; i < m_checkBoxList.Count; i++)
            {
                m_bCheckList[i] = true;
            }

            InitialItemStatus();
            Btn_OK_Click();
        }

        #endregion

        #region Item Function

        /// <summary>
        /// Applies one toggle of activeBox and keeps index 0, Select All and the other items
        /// consistent. Return or F3 toggle the box here; keyboard Space leaves the toggle to the
        /// checkbox and works with the value it will have; a mouse click arrives with the toggle
        /// already done. bSb, bChoose and bCheck hold that resulting value in each case.
        /// </summary>
        private void CheckedItem(Keys enterKeys, bool isMouseClick)
        {
            bool bCheckAll    = true;
            bool bCheckedItem = false;

            if (activeBox.GetType().Name != "CheckBox")
            {
                return;
            }

            // Check Off
            if (enterKeys != Keys.Space && !isMouseClick)
            {
                activeBox.Checked = !activeBox.Checked;
            }

            // Select Sb?
            if (activeBox == m_checkBoxList[0])
            {
                // Checking index 0 clears every enabled item from index 1 on, Select All included.
                bool bSb     = activeBox.Checked;
                if (enterKeys == Keys.Space && !isMouseClick)
                {
                    bSb = !bSb;
                }

                if (bSb)
                {
                    for (int i = 1; i < m_checkBoxList.Count; ++i)
                    {
                        if (m_checkBoxList[i].Enabled)
                        {
                            m_checkBoxList[i].Checked = false;
                        }
                    }
                }
            }
            else
            {
                // Select All?
                if (activeBox == m_checkBoxList[1])
                {
                    // Select All copies its new value to every enabled item from index 2 on, and
                    // clears index 0 when set.
                    bool bChoose = m_checkBoxList[1].Checked;
                    if (enterKeys == Keys.Space && !isMouseClick)
                    {
                        bChoose = !bChoose;
                    }

                    for (int i = 2; i < m_checkBoxList.Count; ++i)
                    {
                        if (m_checkBoxList[i].Enabled)
                        {
                            m_checkBoxList[i].Checked = bChoose;
                        }
                    }

                    if( bChoose )
                    {
                        m_checkBoxList[0].Checked = false;
                    }
                }

                // Rescans the enabled items, using the pending value for activeBox under Space:
                // bCheckAll ends false if any is unchecked and bCheckedItem true if any is
                // checked. With no enabled items both keep their start values.
                for (int i = 2; i < (int)SelectItem.MAX_SELECTITEM; ++i)
                {
                    if (m_checkBoxList[i].Enabled)
                    {
                        bool bCheck = m_checkBoxList[i].Checked;
                        if (activeBox == m_checkBoxList[i] && enterKeys == Keys.Space && !isMouseClick)
                        {
                            bCheck = !bCheck;
                        }

                        if (!bCheck)
                        {
                            bCheckAll = false;
                        }
                        else if (!bCheckedItem)
                        {
                            bCheckedItem = true;
                        }
                    }
                }

                // Select All follows the items unless it was the box just used; e.g. checking the
                // last unchecked enabled item with Return makes bCheckAll true and checks Select
                // All.
                if (activeBox != m_checkBoxList[1])
                {
                    m_checkBoxList[1].Checked = bCheckAll;
                }

                // Any checked item clears index 0.
                if (bCheckedItem)
                {
                    m_checkBoxList[0].Checked = false;
                }
            }
        }

        /// <summary>
        /// Fixed English captions. The status routines compare against these exact strings, and
        /// InitComponent uses them when a resource lookup is empty; an index outside the enum
        /// returns strDefault.
        /// </summary>
        public static String GetItemString(int nIndex, String strDefault)
        {
            switch ((SelectItem)nIndex)
            {
                case SelectItem.PLC:
                    {
                        return "PLC Ladder";
                    }

                case SelectItem.PARAMETER:
                    {
                        return "Parameter";
                    }

                case SelectItem.PARAMETEREXT:
                    {
                        return "ParameterExt";
                    }

                case SelectItem.MACRO:
                    {
                        return "Macro";
                    }

                case SelectItem.REGISTRY:
                    {
                        return "Registry Data";
                    }

                case SelectItem.OCRES:
                    {
                        return "OCRes";
                    }

                case SelectItem.HISTORYALARM:
                    {
                        return "History Alarm";
                    }

                case SelectItem.OPLOG:
                    {
                        return "OpLog File";
                    }

                case SelectItem.DRIVERPARAM:
                    {
                        return "Driver Parameter";
                    }

                case SelectItem.DATALOG:
                    {
                        return "DataLog File";
                    }

                case SelectItem.OBMETEC:
                    {
                        return "ObmeTec";
                    }

                case SelectItem.ALLSELECT:
                    {
                        return "Select All";
                    }

                case SelectItem.AUTHODATA:
                    {
                        return "Authority Data";
                    }

                case SelectItem.SPLCADATA:
                    {
                        return "SPLCA Data";
                    }

                case SelectItem.ECAMDATA:
                    {
                        return "ECam Data";
                    }

                default:
                    {
                        return strDefault;
                    }
            }
        }

        /// <summary>
        /// Folder names inside a zip; each maps back to its own item through GetItemIndex. OBMETEC
        /// and ALLSELECT have none and return strDefault, and GetRestoreItemDirList starts at PLC,
        /// so it never asks for them.
        /// </summary>
        public static String GetItemFolder(int nIndex, String strDefault)
        {
            switch ((SelectItem)nIndex)
            {
                case SelectItem.PLC:
                    {
                        return "Ladder";
                    }

                case SelectItem.PARAMETER:
                    {
                        return "Parameter";
                    }

                case SelectItem.PARAMETEREXT:
                    {
                        return "ParameterExt";
                    }

                case SelectItem.MACRO:
                    {
                        return "Macro";
                    }

                case SelectItem.REGISTRY:
                    {
                        return "Registry";
                    }

                case SelectItem.OCRES:
                    {
                        return "OCRes";
                    }

                case SelectItem.HISTORYALARM:
                    {
                        return "HistoryAlarm";
                    }

                case SelectItem.OPLOG:
                    {
                        return "OpLog";
                    }

                case SelectItem.DRIVERPARAM:
                    {
                        return "DriverParameter";
                    }

                case SelectItem.DATALOG:
                    {
                        return "DataLog";
                    }
                case SelectItem.AUTHODATA:
                    {
                        return "AuthoData";
                    }
                case SelectItem.SPLCADATA:
                    {
                        return "SPLCAData";
                    }
                case SelectItem.ECAMDATA:
                    {
                        return "ECamData";
                    }
                default:
                    {
                        return strDefault;
                    }
            }
        }

        /// <summary>
        /// Localised checkbox captions looked up by resource key; any index outside the items
        /// returns "".
        /// </summary>
        public static String GetItemResmap(int nIndex)
        {
            switch ((SelectItem)nIndex)
            {
                case SelectItem.PLC:
                    {
                        return ResMap.Lookup("MMI::Common::PLC");
                    }

                case SelectItem.PARAMETER:
                    {
                        return ResMap.Lookup("MMI::Common::Parameter");
                    }

                case SelectItem.PARAMETEREXT:
                    {
                        return ResMap.Lookup("MMI::Common::ParameterExt");
                    }

                case SelectItem.MACRO:
                    {
                        return ResMap.Lookup("MMI::Common::Macro");
                    }

                case SelectItem.REGISTRY:
                    {
                        return ResMap.Lookup("MMI::Common::Registry");
                    }

                case SelectItem.OCRES:
                    {
                        return ResMap.Lookup("MMI::Common::OCRes");
                    }

                case SelectItem.HISTORYALARM:
                    {
                        return ResMap.Lookup("MMI::Common::HistoryAlarm");
                    }

                case SelectItem.OPLOG:
                    {
                        return ResMap.Lookup("MMI::Common::OpLogFile");
                    }

                case SelectItem.DRIVERPARAM:
                    {
                        return ResMap.Lookup("MMI::Common::DriverParameter");
                    }

                case SelectItem.DATALOG:
                    {
                        return ResMap.Lookup("MMI::Common::DataLogFile");
                    }

                case SelectItem.ALLSELECT:
                    {
                        return ResMap.Lookup("MMI::Common::SelectAll");
                    }

                case SelectItem.OBMETEC:
                    {
                        return ResMap.Lookup("MMI::Common::ObmeTec");
                    }

                case SelectItem.AUTHODATA:
                    {
                        return ResMap.Lookup("MMI::Common::AuthorityData");
                    }

                case SelectItem.SPLCADATA:
                    {
                        return ResMap.Lookup("MMI::Common::SerialPLCAxisParam");
                    }

                case SelectItem.ECAMDATA:
                    {
                        return ResMap.Lookup("MMI::Common::ECamData");
                    }
                    
                default:
                    {
                        return "";
                    }
            }
        }

        /// <summary>
        /// Backup hint for the focused item, shown by CheckBox_GotFocus; indexes without a case
        /// give "".
        /// </summary>
        public static String GetItemHintBackupResmap(int nIndex)
        {
            String strHint = "";
            switch ((SelectItem)nIndex)
            {
                case SelectItem.ALLSELECT:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::AllSelect");
                    }break;

                case SelectItem.PLC:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::PLC");
                    } break;

                case SelectItem.PARAMETER:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::Parameter");
                    } break;

                case SelectItem.PARAMETEREXT:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::ParameterExt");
                    } break;

                case SelectItem.MACRO:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::Macro");
                    } break;

                case SelectItem.REGISTRY:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::Registry");
                    } break;

                case SelectItem.OCRES:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::OCRes");
                    } break;

                case SelectItem.HISTORYALARM:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::HistoryAlarm");
                    } break;

                case SelectItem.OPLOG:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::OpLogFile");
                    } break;

                case SelectItem.DRIVERPARAM:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::DriverParameter");
                    } break;

                case SelectItem.DATALOG:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::DataLogFile");
                    } break;

                case SelectItem.OBMETEC:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::SB");
                    } break;

                case SelectItem.AUTHODATA:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::AuthoData");
                    } break;

                case SelectItem.SPLCADATA:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::SerialPLCAxisParam");
                    } break;

                case SelectItem.ECAMDATA:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::ECamData");
                    } break;

                default:
                    {
                        strHint = "";
                    } break;
            }
            return strHint;
        }

        /// <summary>
        /// Restore hints have no case for HISTORYALARM, OPLOG or DATALOG, so those give "", and
        /// InitialRestoreStatus keeps those items disabled.
        /// </summary>
        public static String GetItemHintRestoreResmap(int nIndex)
        {
            String strHint = "";
            switch ((SelectItem)nIndex)
            {
                case SelectItem.ALLSELECT:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::AllSelect");
                    } break;

                case SelectItem.PLC:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::PLC");
                    } break;

                case SelectItem.PARAMETER:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::Parameter");
                    } break;

                case SelectItem.PARAMETEREXT:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::ParameterExt");
                    } break;

                case SelectItem.MACRO:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::Macro");
                    } break;

                case SelectItem.REGISTRY:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::Registry");
                    } break;

                case SelectItem.OCRES:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::OCRes");
                    } break;

                case SelectItem.DRIVERPARAM:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::DriverParameter");
                    } break;

                case SelectItem.OBMETEC:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::SB");
                    } break;

                case SelectItem.AUTHODATA:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::AuthoData");
                    } break;

                case SelectItem.SPLCADATA:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::SerialPLCAxisParam");
                    } break;

                case SelectItem.ECAMDATA:
                    {
                        strHint = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::ECamData");
                    } break;

                default:
                    {
                        strHint = "";
                    } break;
            }
            return strHint;
        }

        /// <summary>
        /// Size of one item's data on disk, used by CalculateTotalTime for backup. Optional files
        /// are tested with File.Exists first and count 0 when absent; OBMETEC adds three folder
        /// sizes, DATALOG adds both log files, and HISTORYALARM and unknown indexes give 0.
        /// </summary>
        public static ulong GetItemnNeedSize(int nIndex)
        {
            ulong lTotalSize = 0;

            switch ((SelectItem)nIndex)
            {
                case SelectItem.OBMETEC:
                    {
                        lTotalSize =   Tools.Disk.Dir.GetSize(Paths.Res.Maker.Root);
                        lTotalSize +=  Tools.Disk.Dir.GetSize(Paths.Res.RootDir);
                        lTotalSize +=  Tools.Disk.Dir.GetSize(Paths.Dir.Sys);
                    } break;

                case SelectItem.PLC:
                    {
                        lTotalSize = Tools.Disk.File.GetSize(Paths.Dir.Ladder + "\\cnc.lad");
                    } break;

                case SelectItem.PARAMETER:
                    {
                        lTotalSize = Tools.Disk.File.GetSize(Paths.Dir.Param + "\\param.dat");
                    } break;

                case SelectItem.PARAMETEREXT:
                    {
                        if (System.IO.File.Exists(Paths.Dir.SysRes + "\\paramext.pxt"))
                        {
                            lTotalSize = Tools.Disk.File.GetSize(Paths.Dir.SysRes + "\\paramext.pxt");
                        }
                    } break;

                case SelectItem.MACRO:
                    {
                        lTotalSize = Tools.Disk.Dir.GetSize(Paths.Dir.Macro);
                    } break;

                case SelectItem.REGISTRY:
                    {
                        lTotalSize = Tools.Disk.File.GetSize(Paths.Dir.User + "\\Registry.dat");
                    } break;

                case SelectItem.OCRES:
                    {
                        lTotalSize = Tools.Disk.Dir.GetSize(Paths.Res.Maker.Root);
                    } break;

                case SelectItem.OPLOG:
                    {
                        if (System.IO.File.Exists(Paths.Dir.User + "\\OPLog.0"))
                        {
                            lTotalSize = Tools.Disk.File.GetSize(Paths.Dir.User + "\\OPLog.0");
                        }
                    } break;

                case SelectItem.DRIVERPARAM:
                    {

                        if (System.IO.File.Exists(Paths.Dir.User + "\\TunningParam.dat"))
                        {
                            lTotalSize = Tools.Disk.File.GetSize(Paths.Dir.User + "\\TunningParam.dat");
                        }
                        if (System.IO.File.Exists(Paths.Dir.User + "\\AxesLayout.xml"))
                        {
                            lTotalSize = Tools.Disk.File.GetSize(Paths.Dir.User + "\\AxesLayout.xml");
                        }

                        for (int i = 0; i < 6; ++i)
                        {
                            if (System.IO.File.Exists(Paths.Dir.User + string.Format("\\SpindleLayout_S{0}.xml", i + 1)))
                            {
                                lTotalSize = Tools.Disk.File.GetSize(Paths.Dir.User + string.Format("\\SpindleLayout_S{0}.xml", i + 1));
                            }
                        }
                    } break;

                case SelectItem.DATALOG:
                    {
                        if (System.IO.File.Exists(Paths.Dir.User + "\\DataLog0.dat"))
                        {
                            lTotalSize = Tools.Disk.File.GetSize(Paths.Dir.User + "\\DataLog0.dat");
                        }

                        if (System.IO.File.Exists(Paths.Dir.User + "\\DataLog1.dat"))
                        {
                            lTotalSize += Tools.Disk.File.GetSize(Paths.Dir.User + "\\DataLog1.dat");
                        }
                    } break;

                case SelectItem.SPLCADATA:
                    {
                        if (System.IO.File.Exists(Paths.Dir.Param + "\\SerialParam.dat"))
                        {
                            lTotalSize = Tools.Disk.File.GetSize(Paths.Dir.Param + "\\SerialParam.dat");
                        }
                    } break;

                case SelectItem.ECAMDATA:
                    {
                        if (System.IO.File.Exists(Paths.Dir.Param + "\\ECam.xml"))
                        {
                            lTotalSize = Tools.Disk.File.GetSize(Paths.Dir.Param + "\\ECam.xml");
                        }
                    } break;
                case SelectItem.HISTORYALARM:
                    {

                    } break;

                default:
                    {
                        lTotalSize = 0;
                    } break;
            }

            return lTotalSize;
        }

        /// <summary>
        /// Case-insensitive lookup accepting captions such as "PLC Ladder" and every folder name
        /// from GetItemFolder, plus "AlarmMacro" for MACRO and "Plugin" for OCRES. Any other text
        /// returns index 0, OBMETEC.
        /// </summary>
        public static int GetItemIndex(String strItem)
        {
            switch (strItem.ToUpper())
            {
                case "PLC LADDER":
                case "LADDER":
                    {
                        return (int)SelectItem.PLC;
                    }

                case "PARAMETER":
                    {
                        return (int)SelectItem.PARAMETER;
                    }

                case "PARAMETEREXT":
                    {
                        return (int)SelectItem.PARAMETEREXT;
                    }
                    
                case "MACRO":
                case "ALARMMACRO":
                    {
                        return (int)SelectItem.MACRO;
                    }

                case "REGISTRY DATA":
                case "REGISTRY":
                    {
                        return (int)SelectItem.REGISTRY;
                    }

                case "OCRES":
                case "PLUGIN":
                    {
                        return (int)SelectItem.OCRES;
                    }

                case "HISTORY ALARM":
                case "HISTORYALARM":
                    {
                        return (int)SelectItem.HISTORYALARM;
                    }
                
                case "OPLOG FILE":
                case "OPLOG":
                    {
                        return (int)SelectItem.OPLOG;
                    }

                case "DRIVERPARAMETER":
                    {
                        return (int)SelectItem.DRIVERPARAM;
                    }

                case "DATALOG":
                    {
                        return (int)SelectItem.DATALOG;
                    }

                case "OBMETEC":
                    {
                        return (int)SelectItem.OBMETEC;
                    }

                case "AUTHODATA":
                    {
                        return (int)SelectItem.AUTHODATA;
                    }

                case "SPLCADATA":
                    {
                        return (int)SelectItem.SPLCADATA;
                    }

                case "ECAMDATA":
                    {
                        return (int)SelectItem.ECAMDATA;
                    }

                default:
                    {
                        return (int)SelectItem.OBMETEC;
                    }
            }
        }

        /// <summary>
        /// Returns the shared array itself, not a copy, so callers see later changes and their
        /// writes change the screen's selection.
        /// </summary>
        public static bool[] GetSelectItemList()
        {
            return m_bCheckList;
        }

        /// <summary>
        /// Builds the restore folder list from m_bCheckList starting at PLC, so OBMETEC and
        /// ALLSELECT never appear; e.g. PLC and Macro selected gives "Ladder", "Macro" and then
        /// "Plugin".
        /// </summary>
        public static String[] GetRestoreItemDirList()
        {
            List<String> strResult = new List<String>();

            for( int i = (int)SelectItem.PLC; i < (int)SelectItem.MAX_SELECTITEM; ++i )
            {
                String strFolderTemp = GetItemFolder(i, "");
                if (m_bCheckList[i])
                {
                    strResult.Add(strFolderTemp);
                }
            }

            // The generated SB.zip contains a Plugin folder, so it is always added
            strResult.Add("Plugin");

            return strResult.ToArray();
        }

        /// <summary>
        /// Text of the name box: the stem typed for backup or split from the zip name for restore;
        /// the extension is kept apart in FileNameExt.
        /// </summary>
        public String FileName
        {
            get
            {
                return TextFileName.Text;
            }
        }

        /// <summary>
        /// Extension caption set by OpenFileNameInfo or split from the zip name in OpenFileInfo.
        /// </summary>
        public String FileNameExt
        {
            get
            {
                return OCB_SelectItem.ComponentProperty["Lab_FileNameExt.Caption"];
            }
        }

        /// <summary>
        /// Reads and writes the comment box directly, so a value set here is shown at once.
        /// </summary>
        public String FileComment
        {
            get
            {
                return TextFileComment.Text;
            }
            set
            {
                TextFileComment.Text = value;             
            }
        }

        /// <summary>
        /// Caption last written by CalculateTotalTime; it changes only when a query step runs.
        /// </summary>
        public String TotalTime
        {
            get
            {
                return OCB_SelectItem.ComponentProperty["Lab_TotalTimeHint.Caption"];
            }
        }
        #endregion
    }
}
