/*
 * Shows one directory of a file store in a details-view list and lets the user browse, mark, copy,
 * rename and delete its entries. m_FileListArray (an OBFileListData) scans InnerDirPath with
 * Filter and holds the subdirectory and file lists. RefreshFileList rebuilds the rows from those
 * lists, with directory rows first when ShowSubDir is set, and then the first page of files. The
 * one-second timer adds later pages and, on a USB path, rescans when that drive disappears. Most
 * row operations pass a view row index straight into the data lists, so the rows and
 * m_FileListArray must stay in the same order: directories first, then files.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.IO;

using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;


using Paths = Calleno.MMICommon.Paths;
using Disk = Calleno.MMICommon.Tools.Disk;
using NcFile = Calleno.MMICommon.Tools.NcFile;
using static Calleno.MMICommon.FileUtilities;

namespace Calleno.MMICommon.OBControl
{	
    /// <summary>
    /// The control hosts m_FileListView, which fills its whole client area (see OnResize). It
    /// forwards Font, BackColor, ForeColor and focus to that inner view, so callers can treat the
    /// two as one control.
    /// </summary>
    public class OBFileList : Control
    {
        /// <summary>
        /// Most file rows AddFileList appends in one call unless isSortByMultiMark is set. With 450
        /// files and no directories, the first refresh shows 200 rows, the next tick adds 200 more
        /// and the tick after that adds the last 50.
        /// </summary>
        public const int OBFL_PAGEROWS = 200;
        #region ENUMERATION
        public enum ESort
        {
            Name,
            Size,
            Date
        };
        #endregion

        #region MEMORY VARIABLE
        #region PRIVATE
        /// <summary>
        /// History of parent directories. ItemActivate pushes InnerDirPath before it enters a
        /// subdirectory and pops the last entry when it goes back up. Setting DirPath or calling
        /// SetPathFilter clears it.
        /// </summary>
        private System.Collections.Generic.List<String> m_DirPathSeq = new System.Collections.Generic.List<String>();
        /// <summary>
        /// Set from m_FileListArray.SubDirList.Count by RefreshFileList, and reset to 0 first. It
        /// counts the directories found even when ShowSubDir hides their rows.
        /// </summary>
        private int m_SubDirsCount = 0;	//目錄檔數量
        /// <summary>
        /// File count from the last scan, which includes files whose rows have not yet been paged
        /// into the view.
        /// </summary>
        private long m_FilesCount = 0;	//其他檔數量
        /// <summary>
        /// Root directory given through DirPath or SetPathFilter. m_InnerDirPath is the directory
        /// being shown, and it changes as the user moves into and out of subdirectories.
        /// </summary>
        private string m_DirPath = "";
        private string m_InnerDirPath = "";
        private string m_Filter = "";
        /// <summary>
        /// True while the root is shown. ItemActivate reads it to decide whether row 0 means "go up
        /// one level" (below the root) or "leave this screen" (at the root, on a ".." row).
        /// </summary>
        private bool m_TopDir = true;
        private bool m_MultiSelected = false;
        private bool m_ShowExtName = true;
        private bool m_ShowSubDir = false;
        private bool m_ShowItemImage = true;
        /// <summary>
        /// Besides being stored, it enables or disables the inner list view and gates both SetFocus
        /// overloads.
        /// </summary>
        private bool m_Selected = true;
        /// <summary>
        /// Set by AddMultiCol. While it is true, every row built afterwards gets an extra sub item
        /// at position 1, matching the column inserted there.
        /// </summary>
        private bool m_bHasMultiCol = false;
        /// <summary>
        /// Holds the clamped value written through FileIndex. RefreshFileList resets it to 0, but
        /// the FileIndex getter reads the view's selection instead.
        /// </summary>
        private int m_FileIndex = 0;
        private Color m_SelForeColor = Color.White;
        private Color m_SelBackColor = Color.Blue;
        private BorderStyle m_BorderStyle;
        /// <summary>
        /// Data source for names, sizes, dates, types and file contents, looked up by view row
        /// index.
        /// </summary>
        private OBFileListData m_FileListArray = new OBFileListData();
        private System.Windows.Forms.ListView m_FileListView = new System.Windows.Forms.ListView();
        /// <summary>
        /// Created disabled with a 1000 ms interval. RefreshFileList enables it when the control
        /// has a parent. Dispose, DisableRefresh and any failure while adding rows turn it off
        /// again.
        /// </summary>
        private System.Windows.Forms.Timer tmr_FileListView = new System.Windows.Forms.Timer();
        private bool m_bSortByMultiMark = false;
        #endregion

        #region PUBLIC
        /// <summary>
        /// Invoked with m_BackAction when the ".." row is activated at the root.
        /// </summary>
        public Calleno.MMICommon.ScreenBase.DoBrowserActionEventHandler RaiseEvent;
        #endregion

        /// <summary>
        /// Action name passed to RaiseEvent on leaving the screen. It is set only through the
        /// write-only BackAction property.
        /// </summary>
        private string m_BackAction = "";
        public delegate void DoChangeToExternalControl();
        /// <summary>
        /// Optional callback run right after RaiseEvent when the ".." row at the root is activated.
        /// </summary>
        public DoChangeToExternalControl ChangeToExternalControl;
        #endregion

        #region PUBLIC
        /// <summary>
        /// Also copies the flag into m_FileListArray. When it is true, AddFileList adds every
        /// remaining file in one call instead of a page, and within that batch it lists files
        /// marked with "$1" before the unmarked ones.
        /// </summary>
        public bool isSortByMultiMark
        {
            get { return m_bSortByMultiMark; }
            set { m_bSortByMultiMark = value; m_FileListArray.isSortByMultiMark = value; }
        }

        /// <summary>
        /// Inserts the column at position 1, between Name and Size, and then recomputes widths.
        /// Rows built after this call get a matching sub item at position 1, while rows already
        /// present do not. ResizeColumsWidth supplies a width for position 1 only when
        /// Machine.isEnableAxesGroup is true. Each call inserts one more column.
        /// </summary>
        public void AddMultiCol()
        {
            m_bHasMultiCol = true;
            ColumnHeader ch = new ColumnHeader();
            ch.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::MultiPath");
            ch.TextAlign = HorizontalAlignment.Center;
            m_FileListView.Columns.Insert(1, ch);
            ResizeColumsWidth();
        }

        public override System.Drawing.Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                m_FileListView.Font = value;
            }
        }

        /// <summary>
        /// Reports focus when either the inner list view or the control itself holds it, since
        /// keyboard focus is normally moved to the inner view.
        /// </summary>
        public override bool Focused
        {
            get
            {
                return m_FileListView.Focused || base.Focused;
            }
        }

        public bool Selected
        {
            get
            {
                return m_Selected;
            }
            set
            {
                // Disabling the inner view while unselected also blocks its mouse and keyboard
                // input until Selected is set back to true.
                m_Selected = value;

                // Add for avoid show black 0109
                if (m_Selected)
                {
                    m_FileListView.Enabled = true;
                }
                else
                {
                    m_FileListView.Enabled = false;
                }
            }
        }
        /// <summary>
        /// Setting a new root runs these steps in order. It clears the history and marks the root
        /// as the top. It sets InnerDirPath, which trims a trailing backslash. It derives the root
        /// segment, sets the USB flag from that segment and then rescans. For example,
        /// "\USBDisk2\PROG" gives root "USBDisk2", so m_bIsUSB is true and each tick polls that
        /// drive.
        /// </summary>
        public string DirPath
        {
            get
            {
                return m_DirPath;
            }
            set
            {
                m_DirPath = value;
                m_DirPathSeq.Clear();
                this.SetTopDir(true);
                InnerDirPath = m_DirPath;
                m_sPathRoot = getPathRoot(InnerDirPath);
                m_bIsUSB = m_sPathRoot.StartsWith("USBDisk");
                RefreshFileList();
            }
        }

        /// <summary>
        /// Returns the first non-empty segment after splitting on backslashes. So "\NC\SUB" gives
        /// "NC", and "\" gives "" because all of its segments are empty.
        /// </summary>
        private String getPathRoot(String sFullPath)
        {
            var sFolders = sFullPath.Split('\\');
            for (int i = 0; i < sFolders.Length; ++i)
            {
                if (sFolders[i] != "")
                {
                    return sFolders[i];
                }
            }

            return "";
        }

        /// <summary>
        /// The setter removes one trailing backslash when the path is longer than one character.
        /// The root "\" stays as it is, "\NC\" becomes "\NC", and "\NC\\" becomes "\NC\".
        /// </summary>
        public string InnerDirPath
        {
            get
            {
                return m_InnerDirPath;
            }
            set
            {
                m_InnerDirPath = value;
                if (m_InnerDirPath.Length > 1)
                {
                    if (m_InnerDirPath.Substring(m_InnerDirPath.Length - 1, 1) == "\\")
                        m_InnerDirPath = m_InnerDirPath.Substring(0, m_InnerDirPath.Length - 1);
                }
            }
        }
        /// <summary>
        /// An empty string is ignored: the previous filter is kept and no rescan happens. Any other
        /// value replaces the filter and reloads the list at once.
        /// </summary>
        public string Filter
        {
            get
            {
                return m_Filter;
            }
            set
            {
                if (value.Length > 0)
                {
                    m_Filter = value;
                    RefreshFileList();
                }
            }
        }

        public BorderStyle BorderStyle
        {
            get
            {
                return m_BorderStyle;
            }
            set
            {
                m_BorderStyle = value;
            }
        }

        public Color SelForeColor
        {
            get
            {
                return m_SelForeColor;
            }
            set
            {
                m_SelForeColor = value;
            }
        }
        public override System.Drawing.Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                m_FileListView.BackColor = value;
            }
        }
        public override System.Drawing.Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                m_FileListView.ForeColor = value;
            }
        }

        public Color SelBackColor
        {
            get
            {
                return m_SelBackColor;
            }
            set
            {
                m_SelBackColor = value;
            }
        }
        /// <summary>
        /// Turning this on shows checkboxes. m_FileListView_ItemCheck then keeps every non-file row
        /// unchecked.
        /// </summary>
        public bool MultiSelected
        {
            get
            {
                return m_MultiSelected;
            }
            set
            {
                m_MultiSelected = value;
                if (m_MultiSelected)
                {
                    m_FileListView.CheckBoxes = true;
                }
                else
                {
                    m_FileListView.CheckBoxes = false;
                }
            }
        }
        /// <summary>
        /// The setter clamps to 0 through count-1 and then selects that row. With an empty list it
        /// selects no row.
        /// </summary>
        public int FileIndex
        {
            // Reads the view's current selection, not m_FileIndex, so it returns -1 when no row is
            // selected.
            get
            {
                return ListViewIndexValue();
            }
            set
            {
                if (m_FileListView != null)
                {
                    m_FileIndex = value;
                    // The upper bound is the total of directories and files scanned. With 3
                    // directories and 10 files, 20 becomes 12 and -5 becomes 0.
                    if (m_FileIndex > m_SubDirsCount + (int)m_FilesCount - 1)
                        m_FileIndex = m_SubDirsCount + (int)m_FilesCount - 1;

                    if (m_FileIndex < 0)
                        m_FileIndex = 0;

                    // The inner view is focused first so that the selection is shown highlighted.
                    m_FileListView.Focus();
                    // The scanned count can exceed the rows already paged in. With 450 files and
                    // 200 rows shown, an index of 300 passes the clamp but selects nothing.
                    if (m_FileIndex < m_FileListView.Items.Count)
                        m_FileListView.Items[m_FileIndex].Selected = true;
                }
            }
        }

        /// <summary>
        /// Includes files whose rows have not been added yet, so it can be larger than the number
        /// of visible rows.
        /// </summary>
        public long Count
        {
            get
            {
                return m_SubDirsCount + m_FilesCount;
            }
        }
        public long SubDirsCount
        {
            get
            {
                return m_SubDirsCount;
            }
        }
        public long FilesCount
        {
            get
            {
                return m_FilesCount;
            }
        }

        public bool ShowExtName
        {
            get
            {
                return m_ShowExtName;
            }
            set
            {
                m_ShowExtName = value;
            }
        }

        public bool ShowSubDir
        {
            get
            {
                return m_ShowSubDir;
            }
            set
            {
                m_ShowSubDir = value;
                m_FileListArray.SetShowSubDir(m_ShowSubDir);
            }
        }

        /// <summary>
        /// Finds the column by its localized header text and sets only that width. If no header
        /// matches, nothing changes. Size, Date and Comment below work the same way.
        /// </summary>
        public int NameLength
        {
            set
            {
                for (int i = 0; i < m_FileListView.Columns.Count; ++i)
                {
                    ColumnHeader item = m_FileListView.Columns[i];
                    if (item.Text == Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Name"))
                    {
                        item.Width = value;
                        break;
                    }
                }
            }
        }

        public int SizeLength
        {
            set
            {
                for (int i = 0; i < m_FileListView.Columns.Count; ++i)
                {
                    ColumnHeader item = m_FileListView.Columns[i];
                    if (item.Text == Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Size"))
                    {
                        item.Width = value;
                        break;
                    }
                }
            }
        }

        public int DateLength
        {
            set
            {
                for (int i = 0; i < m_FileListView.Columns.Count; ++i)
                {
                    ColumnHeader item = m_FileListView.Columns[i];
                    if (item.Text == Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Date"))
                    {
                        item.Width = value;
                        break;
                    }
                }
            }
        }

        public int CommentLength
        {
            set
            {
                for (int i = 0; i < m_FileListView.Columns.Count; ++i)
                {
                    ColumnHeader item = m_FileListView.Columns[i];
                    if (item.Text == Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Comment"))
                    {
                        item.Width = value;
                        break;
                    }
                }
            }
        }

        public string BackAction
        {
            set
            {
                m_BackAction = value;
            }
        }

        /// <summary>
        /// Image 0 is the folder bitmap and image 1 is the file bitmap, and AddFileListItem's
        /// ItemType picks between them. The list is rebuilt only when both bitmaps exist; otherwise
        /// the current image list is left alone. Turning the flag off removes the images.
        /// </summary>
        public bool ShowItemImage
        {
            get
            {
                return m_ShowItemImage;
            }
            set
            {
                m_ShowItemImage = value;
                if (m_ShowItemImage)
                {
                    if (File.Exists(Paths.Res.RePath(@"\Common\Image\Folder.bmp")) && File.Exists(Paths.Res.RePath(@"\Common\Image\File.bmp")))
                    {
                        m_FileListView.SmallImageList = new ImageList();
                        m_FileListView.SmallImageList.ImageSize = new Size(20, 20);
                        m_FileListView.SmallImageList.Images.Add(new Bitmap(Paths.Res.RePath(@"\Common\Image\folder.bmp")));
                        m_FileListView.SmallImageList.Images.Add(new Bitmap(Paths.Res.RePath(@"\Common\Image\File.bmp")));
                    }
                }
                else
                {
                    m_FileListView.SmallImageList = null;
                }
            }
        }
        #endregion

        #region CONSTRUCT AND DESTRUCT
        /// <summary>
        /// Event handlers are wired first, then the view settings. Columns start at width 0 until
        /// ResizeColumsWidth runs on the first resize. The font size is 12 times
        /// MMIConfig.ScreenStretch, so a stretch of 1.5 gives 18 points.
        /// </summary>
        public OBFileList()
        {
            m_FileListView.ItemActivate += new EventHandler(m_FileListView_ItemActivate);
            m_FileListView.SelectedIndexChanged += new EventHandler(m_FileListView_SelectedIndexChanged);
            m_FileListView.ItemCheck += new ItemCheckEventHandler(m_FileListView_ItemCheck);

            m_FileListView.View = View.Details;
            m_FileListView.CheckBoxes = false;
            m_FileListView.FullRowSelect = true;
            m_FileListView.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_FileListView.Activation = ItemActivation.TwoClick;
            m_DirPath = @"\";
            m_InnerDirPath = @"\";
            m_Filter = "*.*";
            m_SelForeColor = Color.White;
            m_SelBackColor = Color.Blue;
            Controls.Add(m_FileListView);
            m_FileListView.Columns.Add(Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Name"), 0, HorizontalAlignment.Left);
            m_FileListView.Columns.Add(Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Size"), 0, HorizontalAlignment.Left);
            m_FileListView.Columns.Add(Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Date"), 0, HorizontalAlignment.Left);
            m_FileListView.Columns.Add(Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Comment"), 0, HorizontalAlignment.Left);

            tmr_FileListView.Interval = 1000;
            tmr_FileListView.Enabled = false;
            tmr_FileListView.Tick += new EventHandler(tmr_FileListView_Tick);

            //detect USB
            m_bPreUSBExist = new bool[m_nUSBCount];
            // Field initializers run before this body, so m_nUSBCount is already 9 here. Recording
            // each drive's current presence means the first tick reports only changes that happen
            // after construction.
            for (int i = 0; i < m_nUSBCount; ++i)
            {
                updateUSBState(i);
            }
        }
        /// <summary>
        /// The timer is turned off first, so no further Tick runs against the inner view while it
        /// is being torn down.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            tmr_FileListView.Enabled = false;
            base.Dispose(disposing);
        }
        #endregion

        #region FILE OPERATION
        /// <summary>
        /// Vetoes checking any row whose data type is not "File", so directory rows never become
        /// checked, whether by click, SelectedFile or ItemActivate.
        /// </summary>
        private void m_FileListView_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            if (GetItemType(e.Index) != "File")
            {
                e.NewValue = System.Windows.Forms.CheckState.Unchecked;
            }
        }

        public void SelectedFile()
        {
            if (m_MultiSelected == true)
            {
                // This toggles the focused row. It does nothing when no row holds
                // focus.
                if (m_FileListView.Items.Count > 0 && m_FileListView.FocusedItem != null)
                {
                    ListViewItem item = m_FileListView.FocusedItem;
                    item.Checked = !item.Checked;
                    m_FileListView.Focus();
                }
            }
        }
        /// <summary>
        /// Checks only file rows already in the view. Files beyond the current page are not
        /// checked, because their rows do not exist yet.
        /// </summary>
        public void SelectedAllFile()
        {
            if (m_MultiSelected == true)
            {
                for (int i = 0; i < m_FileListView.Items.Count; i++)
                {
                    if (GetItemType(i) == "File")	//略過目錄檔
                    {
                        ListViewItem item = m_FileListView.Items[i];
                        item.Checked = true;
                    }
                }
                m_FileListView.Focus();
            }
        }

        /// <summary>
        /// Runs whether or not MultiSelected is on. Names come from m_FileListArray by row index,
        /// so they keep their extension even when ShowExtName hides it in the view.
        /// </summary>
        public System.Collections.Generic.List<String> GetSelectedFiles()
        {
            int i;
            System.Collections.Generic.List<String> resultA = new System.Collections.Generic.List<string>();
            resultA.Clear();
            for (i = 0; i < m_FileListView.Items.Count; i++)
            {
                ListViewItem item = m_FileListView.Items[i];
                if (item.Checked)
                {
                    resultA.Add(this.GetFileName(i));
                }
            }
            return resultA;
        }
        //取消選取所有檔案
        public void CancelSelectedAllFile()
        {
            if (m_MultiSelected == true)
            {
                for (int i = 0; i < m_FileListView.Items.Count; i++)
                {
                    ListViewItem item = m_FileListView.Items[i];
                    item.Checked = false;
                }
                m_FileListView.Focus();
            }
        }

        //刷新ListView
        public void DisableRefresh()
        {
            tmr_FileListView.Enabled = false;
        }

        /// <summary>
        /// This accessor and the three below look up m_FileListArray by view row index. They give
        /// the right entry only while rows and data are in the same order, with directories first.
        /// </summary>
        public string GetItemType(int Index)
        {
            return m_FileListArray.GetItemType(Index);
        }
        public string GetFileName(int Index)
        {
            return m_FileListArray.GetFileName(Index);
        }
        public string GetFileSize(int Index)
        {
            return m_FileListArray.GetFileSize(Index);
        }
        public string GetFileDate(int Index)
        {
            return m_FileListArray.GetFileDate(Index);
        }

        //--USB--
        private int m_nUSBCount = 9;
        private bool[] m_bPreUSBExist;

        private bool isUSBExist(int nUSBIndex)//index from 0
        {
            return Directory.Exists(getUSBPath(nUSBIndex));
        }
        /// <summary>
        /// Set by the DirPath setter when the root segment starts with "USBDisk". While it is true,
        /// each timer tick checks whether that drive is still present.
        /// </summary>
        private bool m_bIsUSB = false;
        private String m_sPathRoot = "";
        //--USB--

        //複製檔案
        public void CopyFile(string szSrc, string szDst)
        {
            try
            {
                bool FileExist = File.Exists(szDst);

                if (FileCopyBox.CopyTo(szSrc, szDst, true, true))  //copy success
                {
                    if (!FileExist)  //need add item
                    {
                        InsertFileListItem(m_FileListView, szDst);
                    }
                }
            }
            catch (IOException ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as CopyFile but merges through FileCopyBox.MergeHugeNc. A row
        /// is added only when the destination did not exist before.
        /// </summary>
        public void MergeHugeNc(string szSrc, string szDst)
        {

            try
            {
                bool FileExist = File.Exists(szDst);

                if (FileCopyBox.MergeHugeNc(szSrc, szDst, true))  //copy success
                {
                    if (!FileExist)  //need add item
                    {
                        InsertFileListItem(m_FileListView, szDst);
                    }
                }
            }
            catch (IOException ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
        }

        //刪除檔案
        public void DeleteCheckedFile()
        {
            ListViewItem item;
            int i;
            int iFinishCount = 0;
            int iCurIndex = ListViewIndexValue();
            for (i = 0; i < m_FileListView.Items.Count; i++)
            {
                item = m_FileListView.Items[i];
                if (item.Checked)
                {
                    iFinishCount++;
                }
            }

            if (iFinishCount > 0)
            {
                String sMessage;
                MMI_MessageBox.InputButton enumBtn = MMI_MessageBox.InputButton.YesNo;
                try
                {
                    sMessage = Calleno.OpenCNC.ResMap.Lookup("MMI::Program::DelFileCheck") + "?";
                    if (ShowMessageBox.Show(sMessage, Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Title"), enumBtn)
                      == DialogResult.Yes)
                    {
                        //修改delete的方法,解決因删除操作造成的记忆体暂用 Add here 本地操作
                        DoDeleteCheckedFiles();
                        if (iCurIndex >= 0 && m_FileListView.Items.Count > iCurIndex)
                        {
                            m_FileListView.Items[iCurIndex].Focused = true;
                            m_FileListView.Items[iCurIndex].Selected = true;
                        }
                        else if (m_FileListView.Items.Count >= 1)
                        {
                            m_FileListView.Items[m_FileListView.Items.Count - 1].Focused = true;
                            m_FileListView.Items[m_FileListView.Items.Count - 1].Selected = true;
                        }

                        m_FileListView.Update();
                    }
                }
                catch (IOException ex)
                {
                    ShowMessageBox.Show(ex.Message);
                }
            }


        }

        //刪除機床中勾選的檔案
        public void DoDeleteCheckedFiles()
        {
            if (m_MultiSelected == true)
            {
                FileInfo f;
                int i = 0;
                ListViewItem item;
                for (i = 0; i < m_FileListView.Items.Count; i++)
                {
                    item = m_FileListView.Items[i];
                    if (item.Checked)
                    {
                        if (Machine.isFileInUse(item.Text) && m_InnerDirPath != Paths.Dir.Macro)
                        {
                            ShowMessageBox.Show(item.Text + Calleno.OpenCNC.ResMap.Lookup("MMI::Program::DelFileInhibit"), Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Title"));
                        }
                        else
                        {
                            // Row indexes below SubDirList.Count are directories, because their
                            // rows come first.
                            if (i < m_FileListArray.SubDirList.Count)	//目錄檔		
                            {
                                Directory.Delete(InnerDirPath + "\\" + item.Text, true);
                            }
                            else
                            {
                                f = new FileInfo(InnerDirPath + "\\" + item.Text);
                                MMI_MessageBox.InputButton btn = MMI_MessageBox.InputButton.YesNo;
                                // For a read-only file, answering Yes clears its attributes so the
                                // delete can go through. Answering No unchecks the row, so both
                                // the delete below and the row removal in the second pass skip it.
                                if ((((int)f.Attributes) > 0) && ((f.Attributes & (FileAttributes.ReadOnly)) == (FileAttributes.ReadOnly)))
                                {
                                    if (ShowMessageBox.Show(f.Name + Calleno.OpenCNC.ResMap.Lookup("MMI::Program::DelReadOnlyFile"),
                                        Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Title"), btn) == DialogResult.Yes)
                                        f.Attributes = FileAttributes.Normal;
                                    else
                                        item.Checked = false;
                                }
                                if (item.Checked)
                                try
                                {
                                    NcFile.DeleteHMF(InnerDirPath + "\\" + item.Text);
                                    Calleno.MMICommon.Tools.Disk.File.CheckAndRemove(f.DirectoryName + @"\" + f.Name);
                                }
                                catch (Exception ex)
                                {
                                    ShowMessageBox.Show(ex.Message);
                                }
                            }
                        }
                    }
                }

                //刪除ListView內容
                i = m_FileListView.Items.Count - 1;
                while (i >= 0)
                {
                    item = m_FileListView.Items[i];
                    if (item.Checked)
                    {
                        // Repeats the in-use test from the first pass, so rows for files that were
                        // skipped there stay in the list.
                        if (!(Machine.isFileInUse(item.Text) && m_InnerDirPath != Paths.Dir.Macro))
                        {
                            m_FileListView.Items.RemoveAt(i);
                            if (i < m_FileListArray.SubDirList.Count)
                            {
                                m_FileListArray.SubDirList.RemoveAt(i);
                            }
                            else
                            {
                                // File entries sit after the directories, so row i maps to
                                // FileList[i - SubDirList.Count]. For example, with 3 directories,
                                // row 5 is FileList[2].
                                m_FileListArray.FileList.RemoveAt(i - m_FileListArray.SubDirList.Count);
                            }
                        }
                    }
                    i = i - 1;
                }

                m_FileListView.Focus();
            }
        }

        //刪除機床中所有檔案
        public void DeleteAllFile()
        {
            String sMessage;
            MMI_MessageBox.InputButton enumBtn = MMI_MessageBox.InputButton.YesNo;

            try
            {
                sMessage = Calleno.OpenCNC.ResMap.Lookup("MMI::Program::DelAllFileCheck");
                if (ShowMessageBox.Show(sMessage, Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Title"), enumBtn)
                  == DialogResult.Yes)
                {
                    SelectedAllFile();
                    DoDeleteCheckedFiles();
                }
            }
            catch (IOException ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
        }

        //刪除机床中的某个档案-->CUI中RemoveT中用到该FUNCTION
        public void DeleteFile(string fName)
        {
            String sMessage;
            MMI_MessageBox.InputButton enumBtn = MMI_MessageBox.InputButton.YesNo;
            FileInfo f = new FileInfo(fName);
            try
            {
                sMessage = Calleno.OpenCNC.ResMap.Lookup("MMI::Program::DelFileCheck") + f.Name + "?";
                if (ShowMessageBox.Show(sMessage, Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Title"), enumBtn)
                  == DialogResult.Yes)
                {
                    f.Delete();
                    RemoveFileListItem(m_FileListView, f.Name);
                }
            }
            catch (IOException ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
        }

        //檔案改名
        public void RenameFile(string SrcName, string DesName)
        {
            String sMessage;
            MMI_MessageBox.InputButton enumBtn = MMI_MessageBox.InputButton.YesNo;
            FileInfo f_src = new FileInfo(SrcName);
            FileInfo f_des = new FileInfo(DesName);

            try
            {
                if (f_des.Exists)
                {
                    sMessage = f_des.Name + Calleno.OpenCNC.ResMap.Lookup("MMI::Program::OverWrite");
                    if (ShowMessageBox.Show(sMessage, Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Title"), enumBtn)
                      != DialogResult.Yes)
                        return;
                    if (String.Compare(f_src.FullName, f_des.FullName, true) != 0)
                        f_des.Delete();
                }
                f_src.MoveTo(DesName);

                m_FileListArray.SetPath(m_InnerDirPath);
                RefreshFileList();
            }
            catch (IOException ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region EVENT
        //ColsorChang event
        public delegate void CursorChangeEventHandler(object sender, SelectEventArgs e);
        private event CursorChangeEventHandler m_CursorChangeHandler;
        /// <summary>
        /// Raised from m_FileListView_SelectedIndexChanged with the newly selected row, and only
        /// when some row is selected.
        /// </summary>
        public event CursorChangeEventHandler CursorChange
        {
            add
            {
                m_CursorChangeHandler += value;
            }
            remove
            {
                m_CursorChangeHandler -= value;
            }
        }

        //OnFileSelected event
        public delegate void OnFileSelectedEventHandler(object sender, SelectEventArgs e);
        private event OnFileSelectedEventHandler m_FileSelectedHandler;
        /// <summary>
        /// Raised from m_FileListView_ItemActivate with the activated row index, before any rebuild
        /// for a directory change.
        /// </summary>
        public event OnFileSelectedEventHandler OnFileSelected
        {
            add
            {
                m_FileSelectedHandler += value;
            }
            remove
            {
                m_FileSelectedHandler -= value;
            }
        }

        //支持鍵盤操作
        protected override void OnKeyDown(KeyEventArgs e)
        {
            m_FileListView.Focus();
            base.OnKeyDown(e);

        }

        /// <summary>
        /// Stretches the inner view over the control, copies the current colors across again and
        /// recomputes the column widths.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            m_FileListView.Location = new Point(0, 0);
            m_FileListView.Size = new Size(Width, Height);
            m_FileListView.ForeColor = ForeColor;
            m_FileListView.BackColor = BackColor;
            ResizeColumsWidth();
            base.OnResize(e);
        }
        /// <summary>
        /// Gives each column its configured width until the running total reaches the usable width.
        /// That column is shortened to fit and any later columns get width 0. For example, if the
        /// view is 500 wide and BorderSize.Width is 1, the usable width is 500-21-2=477. With
        /// widths 200,100,150,100 the running totals are 200, 300 and 450, which fit, then 550, so
        /// the last column gets 100-73=27.
        /// </summary>
        private void ResizeColumsWidth()
        {
            int totlaWidth = m_FileListView.Width - 21;//21
            int validWidth, nameWidth, i;
            System.Collections.Generic.List<int> colsWidth;
            int accumWidth;
            validWidth = totlaWidth - (SystemInformation.BorderSize.Width) * 2;
            if (validWidth < 0)  //no space to resize, miss some event when init
                return;
            colsWidth = new System.Collections.Generic.List<int>(new int[] {
                MMIConfig.FileListLength_Name, 
                MMIConfig.FileListLength_Size, 
                MMIConfig.FileListLength_Time, 
                MMIConfig.FileListLength_Comment});

            // The width for the multipath column is inserted at position 1, matching where
            // AddMultiCol places that column.
            if (Machine.isEnableAxesGroup)
            {
                colsWidth.Insert(1, MMIConfig.FileListLength_Multi);
            }

            accumWidth = 0;
            for (i = 0; i < m_FileListView.Columns.Count; i++)
            {
                accumWidth += colsWidth[i];
                if (accumWidth < validWidth)
                {
                    m_FileListView.Columns[i].Width = colsWidth[i];
                }
                else
                {
                    m_FileListView.Columns[i].Width = colsWidth[i] - (accumWidth - validWidth);
                    int j = i + 1;
                    for (; j < m_FileListView.Columns.Count; j++)
                    {
                        m_FileListView.Columns[j].Width = 0;
                    }
                    break;
                }
            }
        }

        #endregion

        #region PRIVATE FUNCTION
        private void SetTopDir(bool IsTopDir)
        {
            m_TopDir = IsTopDir;
        }

        //設定目錄及過濾器
        public void SetPathFilter(string DirPath, string Filter)
        {
            m_DirPathSeq.Clear();
            this.SetTopDir(true);
            m_DirPath = DirPath;
            m_InnerDirPath = m_DirPath;
            m_Filter = Filter;
            RefreshFileList();
        }

        //更新ListView內容
        public void RefreshFileList()
        {

            try
            {
                m_FileIndex = 0;

                m_SubDirsCount = 0;		//目錄檔數量
                m_FilesCount = 0;	//其他檔數量

                m_FileListView.Items.Clear();
                if (Directory.Exists(m_InnerDirPath))
                {
                    // The network directory needs a connection first. If connecting fails, the
                    // method returns with the list empty and the timer left as it was.
                    if (Str.Equ(m_InnerDirPath, "\\NETWORK\\CNC"))
                    {
                        if (WNet.ConnectToNetDir() == false)
                        {
                            return;
                        }
                    }

                    m_FileListArray.SetPathFilter(m_InnerDirPath, m_Filter, m_TopDir);
                    if (this.Parent != null)
                    {
                        tmr_FileListView.Enabled = true;
                        m_FilesCount = m_FileListArray.FileList.Count;	//其他檔數量
                        m_SubDirsCount = m_FileListArray.SubDirList.Count;	//目錄檔數量
                        // Directory rows use image 0 and carry only a name. They are added before
                        // AddFileList, so file rows start right after them.
                        if (m_ShowSubDir)
                        {
                            for (int i = 0; i < m_FileListArray.SubDirList.Count; i++)
                            {
                                AddFileListItem(m_FileListView, 0, m_FileListArray.SubDirList[i], "", "", "", "");
                            }
                        }

                        AddFileList();

                    }
                }
                else
                {
                    // For a missing directory, the data object is still given the path and the
                    // timer is still enabled, so USB polling continues on the ticks that follow.
                    m_FileListArray.SetPathFilter(m_InnerDirPath, m_Filter, m_TopDir);
                    if (this.Parent != null)
                    {
                        tmr_FileListView.Enabled = true;
                    }
                }
            }
            catch
            {
            }
        }

        //設定顯示內部磁碟還原項目
        public void SetToRestoreInternalDisk()
        {
            string szRestore = Calleno.OpenCNC.ResMap.Lookup("MMI::Setup::SB::Restore");

            m_FileListView.Items.Clear();
            AddFileListItem(m_FileListView, 0, "..", "", "", "", "");

            if (Calleno.MMICommon.Install_Backup.SB.Type == Calleno.MMICommon.Install_Backup.SB.SBType.Install)
            {
                if (Calleno.MMICommon.Install_Backup.SBUtility.bCanRestoreDiskC)
                    AddFileListItem(m_FileListView, 1, szRestore + " DiskC", "", "", "", "");
                if (Calleno.MMICommon.Install_Backup.SBUtility.bCanRestoreDiskA)
                    AddFileListItem(m_FileListView, 1, szRestore + " DiskA", "", "", "", "");
            }

            SetFocus();
        }

        //設定focus,如果沒檔案反白顯示
        public void SetFocus()
        {
            if (m_Selected)
            {
                this.Focus();
                m_FileListView.Focus();
                if (m_FileListView.Items.Count > 0)
                {
                    int tmpIdx = 0;
                    if (m_FileListView.SelectedIndices.Count > 0)
                    {
                        tmpIdx = ListViewIndexValue();
                    }
                    if (tmpIdx >= 0)
                    {
                        m_FileListView.Items[tmpIdx].Focused = true;
                        m_FileListView.Items[tmpIdx].Selected = true;
                        m_FileListView.EnsureVisible(tmpIdx);
                        m_FileListView.Update();
                    }
                }
            }
        }

        //item改名后可设置focus
        public void SetFocus(string itemName)
        {
            if (!m_Selected)
                return;
            this.Focus();
            m_FileListView.Focus();
            if (m_FileListView.Items.Count > 0)
            {
                int tmpIdx;
                tmpIdx = ListViewIndexValue();
                if (tmpIdx >= 0)
                {
                    m_FileListView.Items[tmpIdx].Focused = false;
                    m_FileListView.Items[tmpIdx].Selected = false;
                }
                int foundIdx, len, i;
                foundIdx = 0;
                len = m_FileListView.Items.Count;
                for (i = 0; i < len; i++)
                {
                    if (m_FileListView.Items[i].SubItems[0].Text == itemName)
                    {
                        foundIdx = i;
                        break;
                    }
                }

                m_FileListView.Items[foundIdx].Focused = true;
                m_FileListView.Items[foundIdx].Selected = true;
                m_FileListView.EnsureVisible(foundIdx);
                m_FileListView.Update();
            }
        }
        #endregion

        //合件換頁
        //合件會打亂排序方式，所以大於200時不換頁
        //單一檔案要按時間及名稱排序除非所有gcode合件才不換頁
        //防止在使用共享路徑下，某個勾選的文件被刪除重命名或修改時間，定時刷新時會把修改的文件置為未勾選狀態
        private string m_HideFileName;

        /// <summary>
        /// AddFileList drops the entry with this exact name from FileList when it reaches it, so
        /// that file never gets a row.
        /// </summary>
        public void SetHideFileName(string FileName)
        {
            m_HideFileName = FileName;
        }

        /// <summary>
        /// This is a binary search on the visible rows, comparing names without regard to case. It
        /// assumes the rows are sorted by name in ascending order. It returns the row index on a
        /// match and -1 otherwise, including when the list is empty.
        /// </summary>
        private int FindItemIndex(ListView lvw_List, string Name)
        {
            int low = 0;
            int high = lvw_List.Items.Count - 1;
            int index = (high - low) / 2 + low;
            ListViewItem item = new ListViewItem("");
            if(high < 0)
            {
                index =-1;
            }
            else
            {
                item = lvw_List.Items[index];
            }
            while (index != -1)
            {
                if (Str.Equ(item.Text, Name))
                    break;
                else
                {
                    // Worked trace with rows a,c,e,g: searching "e" first looks at index 1 ("c"
                    // sorts before "e"), so low becomes 1 and the next index is 2, which matches.
                    // Searching "b" looks at "c", which sorts after it, so the range becomes 0..1.
                    // The index then equals low, so rows 0 and 1 are checked and -1 is returned.
                    if (string.Compare(item.Text, Name, true) > 0)   //true将字母按顺序显示
                    {
                        low = 0;
                        high = index;
                    }
                    else
                        low = index;
                }
                index = (high - low) / 2 + low;
                // When the range can no longer shrink, the rows at low and high are checked for a match.
                if (index == low)
                {
                    if (index >= 0)
                    {
                        item = lvw_List.Items[index];
                        if (Str.Equ(item.Text, Name))
                            return index;
                        else if (Str.Equ(lvw_List.Items[high].Text, Name))
                            return high;
                        else
                            return -1;
                    }
                    else
                        return (-1);
                }
                else
                {
                    item = lvw_List.Items[index];
                }
            }
            return index;
        }

        /// <summary>
        /// This uses the same search as FindItemIndex. It returns the matching row index, or the
        /// row at which to insert Name. With no rows it returns 0.
        /// </summary>
        private int FindInsertIndex(ListView lvw_List, string Name)
        {
            int low = 0;
            int high = lvw_List.Items.Count - 1;
            int index = (high - low) / 2 + low;

            ListViewItem item = new ListViewItem("");

            if(high < 0)
            {
                index =-1;
            }
            else
            {
                item = lvw_List.Items[index];
            }
            while (index != -1)
            {
                if (Str.Equ(item.Text, Name))
                    break;
                else
                {
                    // When a row sorts after Name, the range becomes 0..index; otherwise low moves
                    // up to index. The loop ends by checking the final low and high rows directly.
                    if (String.Compare(item.Text, Name, true) > 0)
                    {
                        low = 0;
                        high = index;
                    }
                    else
                        low = index;
                }
                index = (high - low) / 2 + low;

                if (index == low)
                {
                    if (index >= 0)
                    {
                        item = lvw_List.Items[index];
                        if (Str.Equ(item.Text, Name))
                            return index;
                        else
                        {
                            // Worked trace with rows a,c,e,g: "d" ends with low 1 ("c") and high 2
                            // ("e"); "e" does not sort before "d", so the result is 2 and the new
                            // row goes between c and e. "z" ends at low 2 and high 3, and "g"
                            // sorts before "z", so the result is 4, the end. "0" ends at low 0
                            // ("a"), so the result is 0.
                            if (String.Compare(item.Text, Name, true) < 0)
                                index = (String.Compare(lvw_List.Items[high].Text, Name, true) < 0) ? high + 1 : high;
                            return index;
                        }
                    }
                    else
                    {
                        if (index == -1)  //len=index=0
                            index = low + 1;
                        return index;
                    }
                }
                else
                {
                    item = lvw_List.Items[index];
                }
            }


            // This is reached when the search never ran, which happens with 0 rows.
            if (index == -1)  //len=index=0
                index = low;
            return index;
        }

        /// <summary>
        /// Files still waiting for a row are the scanned files minus the file rows, which is all
        /// rows less the directory count. With 0 directories, 450 files and 200 rows, 250 are left,
        /// so one more page is added.
        /// </summary>
        private void tmr_FileListView_Tick(object sender, EventArgs e)
        {
            int iLeftFileCount = m_FileListArray.FileList.Count - (m_FileListView.Items.Count - m_SubDirsCount);
            if(iLeftFileCount > 0)
            {
                AddFileList();
            }

            if (m_bIsUSB)
            {
                int iUSBIndex = 0;
                // "USBDisk" maps to slot 0, and "USBDisk3" parses to 3, minus 1, giving slot 2.
                // getUSBPath(2) turns that back into "\USBDisk3".
                if (m_sPathRoot.Length != 7)    //length of "USBDisk" = 7
                {
                    iUSBIndex = int.Parse(m_sPathRoot.Remove(0, 7)) - 1;
                }
                // The list is rebuilt only when the drive has gone from present to absent. A drive
                // appearing again returns 1 and triggers nothing here.
                bool bShouldRefreshUSB = (updateUSBState(iUSBIndex) == -1);
                if (bShouldRefreshUSB)
                {
                    RefreshFileList();    //update case: usb's state changed
                }
            }
        }

        /// <summary>
        /// Compares the drive's current presence with the value recorded last time, then always
        /// records the current value, so each change is reported once. nUSBIndex must lie in
        /// 0..m_nUSBCount-1.
        /// </summary>
        private int updateUSBState(int nUSBIndex)  ///-1 state change USB(-), 1 state changeUSB(+), 0 no state change
        {
            int nRet = 0;
            if (!isUSBExist(nUSBIndex) && m_bPreUSBExist[nUSBIndex])
            {
                nRet = -1;
            }
            else if (isUSBExist(nUSBIndex) && !m_bPreUSBExist[nUSBIndex])
            {
                nRet = 1;
            }
            m_bPreUSBExist[nUSBIndex] = isUSBExist(nUSBIndex);
            return nRet;
        }

        /// <summary>
        /// Slot 0 gives "\USBDisk", slot 1 gives "\USBDisk2" and slot 8 gives "\USBDisk9".
        /// </summary>
        private string getUSBPath(int nUSBIndex)
        {
            int iTempCount = nUSBIndex + 1;
            String sUSBPath = @"\USBDisk";
            if (nUSBIndex != 0)
            {
                sUSBPath = sUSBPath + iTempCount.ToString();
            }
            return sUSBPath;
        }

        /// <summary>
        /// The view index, less the directory rows shown ahead of the files, is used as an index
        /// into FileList.
        /// </summary>
        private void RemoveFileListItem(ListView lvw_List, string Name)
        {
            int index;
            index = FindItemIndex(lvw_List, Name);
            if (index != -1)
            {
                lvw_List.Items.RemoveAt(index);
                m_FileListArray.FileList.RemoveAt(index - m_FileListArray.SubDirList.Count);
            }

        }

        /// <summary>
        /// This adds one file row in sorted position and keeps FileList in step by inserting at the
        /// same index. This assumes no directory rows come first.
        /// </summary>
        private void InsertFileListItem(ListView lvw_List, string Name)
        {
            System.IO.FileInfo FilInfo;
            ListViewItem ListItem;
            ListViewItem.ListViewSubItem SubItem1, SubItem2, SubItem3, SubItem4;
            System.IO.StreamReader sr = null;
            int insertIndex;
            bool hasMultiPath = false;

            try
            {
                FilInfo = new FileInfo(InnerDirPath
                    + "\\" + Name);
                // The position comes from the name-ordered search, and the same index is used
                // below for FileList.
                insertIndex = FindInsertIndex(lvw_List, Name);
                ListItem = new ListViewItem(Name);

                SubItem1 = new ListViewItem.ListViewSubItem();
                SubItem1.Text = FilInfo.Length.ToString();

                SubItem2 = new ListViewItem.ListViewSubItem();
                // The Date column shows the file's last access time.
                SubItem2.Text = FilInfo.LastAccessTime.ToString();

                string content = "";
                // The file is opened at the path FilInfo points to.
                sr = new System.IO.StreamReader(FilInfo.FullName);
                if (sr != null)
                {
                    content = sr.ReadLine() ?? "";
                    // The first line always becomes the Comment column. A "$1" on it marks the
                    // file for the multipath column.
                    if (content.IndexOf("$1") >= 0) //$1 comment
                    {
                        hasMultiPath = true;
                        sr.Close();
                    }
                }

                SubItem3 = new ListViewItem.ListViewSubItem();
                SubItem3.Text = content;

                ListItem.SubItems.Add(SubItem1);
                ListItem.SubItems.Add(SubItem2);
                ListItem.SubItems.Add(SubItem3);

                if (m_bHasMultiCol)
                {
                    // Only when the multipath column exists and line one has no "$1" are up to
                    // four more lines read, so at most five lines are checked in all.
                    if (!hasMultiPath)
                    {
                        if (sr != null)
                        {
                            //只判斷前5行
                            for (int i = 1; i < 5; ++i)
                            {
                                if (sr.EndOfStream)
                                {
                                    break;
                                }

                                content = sr.ReadLine();
                                if (content.IndexOf("$1") >= 0) //$1 comment
                                {
                                    hasMultiPath = true;
                                    break;
                                }
                            }
                            sr.Close();
                        }
                    }
                    SubItem4 = new ListViewItem.ListViewSubItem();
                    if (hasMultiPath)
                    {
                        // The marker "o" appears in the multipath column only when "$1" was found.
                        // Otherwise the sub item is left empty.
                        SubItem4.Text = "o";
                    }
                    ListItem.SubItems.Insert(1,SubItem4);

                }

                sr.Close();
                ListItem.ImageIndex = 0;
                lvw_List.Items.Insert(insertIndex, ListItem);
                m_FileListArray.FileList.Insert(insertIndex, FilInfo);
            }
            catch
            {
                // Any failure, such as an unreadable file, stops the timer. In that case no row
                // and no FileList entry are added.
                tmr_FileListView.Enabled = false;
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// Appends one row at the end with sub items in the order Name, [Multi], Size, Date,
        /// Comment, where Multi appears only while m_bHasMultiCol is set. ItemType becomes the
        /// image index: 0 for a folder and 1 for a file.
        /// </summary>
        private void AddFileListItem(ListView lvw_List, int ItemType,
            string Name, string Size, string Date, string Comment, string isMulti)
        {
            ListViewItem ListItem;//define List Item
            ListViewItem.ListViewSubItem SubItem1, SubItem2, SubItem3, SubItem4;//define Sub Item

            ListItem = new ListViewItem(Name);
            SubItem1 = new ListViewItem.ListViewSubItem();
            SubItem1.Text = Size;

            SubItem2 = new ListViewItem.ListViewSubItem();
            SubItem2.Text = Date;

            SubItem3 = new ListViewItem.ListViewSubItem();
            SubItem3.Text = Comment;

            ListItem.SubItems.Add(SubItem1);
            ListItem.SubItems.Add(SubItem2);
            ListItem.SubItems.Add(SubItem3);

            if (m_bHasMultiCol)
            {
                SubItem4 = new ListViewItem.ListViewSubItem();
                SubItem4.Text = isMulti;
                ListItem.SubItems.Insert(1,SubItem4);
            }

            ListItem.ImageIndex = ItemType;
            lvw_List.Items.Add(ListItem);
        }

        /// <summary>
        /// Appends the next page of file rows after those already shown. With an empty FileList it
        /// only refreshes focus. On any exception it stops the timer, ends the batch update and
        /// shows the stack trace.
        /// </summary>
        public void AddFileList()
        {
            int i, j, FromIndex, ToIndex;
            string Name = "";
            string Comment = "";
            string Multi = "";
            System.Collections.Generic.List<String[]> listA = new System.Collections.Generic.List<string[]>();
            System.Collections.Generic.List<String[]> listB = new System.Collections.Generic.List<string[]>();
            try
            {
                // The row count is also used as the combined data index for the first new file.
                // That only lines up when the directory rows are on screen ahead of the files.
                FromIndex = m_FileListView.Items.Count;
                if (m_FileListArray.FileList.Count == 0)
                {
                    SetFocus();
                    return;
                }

                // This is the number of file rows still missing. With 3 directory rows shown and
                // 450 files, the first call gets 450-3+3=450, which is capped to 200. Later calls
                // get 250, also capped to 200, and then 50.
                ToIndex = m_FileListArray.FileList.Count - m_FileListView.Items.Count + m_SubDirsCount;
                if (ToIndex > OBFL_PAGEROWS && !isSortByMultiMark)
                    ToIndex = OBFL_PAGEROWS;
                m_FileListView.BeginUpdate();

                for (i = 0; i < ToIndex; i++)
                {
                    Name = "";
                    Comment = "";
                    Multi = "";
                    Name = m_FileListArray.GetFileName(FromIndex + i);
                    //防止在使用共享路徑下，某個勾選的文件被刪除重命名或修改時間，定時刷新時會把修改的文件置為未勾選狀態
                    if (Name == m_HideFileName)
                    {
                        // Removing the hidden entry shifts later files down, so the loop stays on
                        // the same i and adds one fewer row.
                        m_FileListArray.FileList.RemoveAt(FromIndex + i - m_FileListArray.SubDirList.Count);
                        i--;
                        ToIndex--;
                        continue;
                    }
                    if (!m_ShowExtName)	// if it is not full name
                    {
                        // The name is cut at the first dot, so "PART.A.NC" is shown as "PART".
                        j = Name.IndexOf(".");
                        if (j >= 0)
                            Name = Name.Substring(0, j);
                    }
                    // The first of up to five lines becomes the comment. Any line containing "$1"
                    // sets the "o" mark, and the scan stops at the first null entry.
                    string [] content = m_FileListArray.GetFileContent((int) FromIndex + i,5);
                    if (content != null)
                    {
                        Comment = content[0];
                        for (int part = 0;part < content.Length;part ++)
                        {
                            if (content[part] == null)
                                break;
                            if (content[part].IndexOf("$1") >=0)  //$1 comment
                            {
                                Multi = "o";
                                break;
                            }
                        }
                    }

                    if (isSortByMultiMark)
                    {
                        if (Multi == "o")   //$1 comment
                        {
                            listA.Add(new string[] {Name,
                                m_FileListArray.GetFileSize(FromIndex + i),
                                m_FileListArray.GetFileDate(FromIndex + i),
                                Comment, 
                                Multi});
                        }
                        else
                        {
                            listB.Add(new string[] {Name,
                                m_FileListArray.GetFileSize(FromIndex + i),
                                m_FileListArray.GetFileDate(FromIndex + i),
                                Comment, 
                                Multi});
                        }
                    }
                    else
                    {
                        AddFileListItem(m_FileListView, 1, Name, 
                            m_FileListArray.GetFileSize(FromIndex + i),
                            m_FileListArray.GetFileDate(FromIndex + i),
                            Comment, Multi);
                    }
                }

                if (isSortByMultiMark)
                {
                    // Within this batch, marked files come first and unmarked files follow, each
                    // group keeping its scan order.
                    for (int ii = 0; ii < listA.Count; ii ++)
                    {
                        AddFileListItem(m_FileListView, 1, listA[ii][0], listA[ii][1], listA[ii][2], listA[ii][3],listA[ii][4]);
                    }
                    for (int ii = 0; ii < listB.Count; ii ++)
                    {
                        AddFileListItem(m_FileListView, 1, listB[ii][0], listB[ii][1], listB[ii][2], listB[ii][3],listB[ii][4]);
                    }
                }

                m_FileListView.EndUpdate();

            }
            catch (Exception ex)
            {
                tmr_FileListView.Enabled = false;
                m_FileListView.EndUpdate();
                ShowMessageBox.Show(ex.StackTrace);
            }
        }
        //ListView中所選中的item
        private int ListViewIndexValue()
        {
            System.Windows.Forms.ListView.SelectedIndexCollection si;
            int iValue;
            si = m_FileListView.SelectedIndices;
            //修正拿到的圓index都是-1問題
            iValue = -1;
            for (int i = 0; i < si.Count; ++i)
            {
                iValue = si[i];
            }
            return iValue;
        }

        /// <summary>
        /// Produces text like "\NC 2 SubDirs 15 Files &lt;free label&gt;: 2500KB", with a free
        /// space of 2,500,000 divided by 1000. The SubDirs part is left out when there are no
        /// directories. English labels stand in whenever the lookup returns an empty string.
        /// </summary>
        public string GetStatusText(int SelectItem)
        {
            string StatusText = InnerDirPath + " ";

            if (SubDirsCount > 0)
                if (Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::SubDirs").Length == 0)
                    StatusText += SubDirsCount.ToString() + " SubDirs";
                else
                    StatusText += SubDirsCount.ToString() + " " + Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::SubDirs");

            if (Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Files").Length == 0)
                StatusText += " " + FilesCount.ToString() + " Files";
            else
                StatusText += " " + FilesCount.ToString() + " " + Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Files");
            StatusText += " " + Calleno.OpenCNC.ResMap.Lookup("MMI::Program::RestSpace") + ": "
                + Disk.GetFreeSpace(InnerDirPath)/1000 + "KB  ";
            // For a file row it appends name, date and size; for any other row type, only "Name: "
            // and the name.
            if (SelectItem >= 0)
            {
                if (GetItemType(SelectItem) == "File")
                {
                    StatusText = StatusText + "   " + Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Name") + ": " + GetFileName(SelectItem)
                              + " " + Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Date") + ": " + GetFileDate(SelectItem)
                              + " " + Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Size") + ": " + GetFileSize(SelectItem);
                }
                else
                {
                    StatusText = StatusText + "Name: " + GetFileName(SelectItem);
                }
            }

            return StatusText;
        }

        //點選ListView中的item後所觸發事件
        public void m_FileListView_ItemActivate(System.Object sender, System.EventArgs e)
        {
            bool TopDir;
            TopDir = false;
            int SelectItem = ListViewIndexValue();
            if (SelectItem == -1)
                return;
            SelectEventArgs args = new SelectEventArgs(SelectItem);

            if (!m_TopDir && SelectItem == 0)
            {
                TopDir = true;
            }
            else
            {
                if (m_TopDir && SelectItem == 0 && m_FileListView.Items[SelectItem].Text == "..")    //RETURN SCREEN
                {
                    if (RaiseEvent != null)
                        RaiseEvent(this, new ActionEventArgs(m_BackAction));
                    if (ChangeToExternalControl != null) // call back
                    {
                        ChangeToExternalControl();
                    }

                    if (m_FileListView.Items[SelectItem].Checked)
                        m_FileListView.Items[SelectItem].Checked = false;

                    return;
                }
            }

            if (TopDir)
            {
                // When only one saved path remains, going back reaches the root, so the top flag
                // is set again before that path is popped into InnerDirPath.
                if (m_DirPathSeq.Count == 1)
                    this.SetTopDir(true);
                InnerDirPath = m_DirPathSeq[m_DirPathSeq.Count - 1];
                m_DirPathSeq.RemoveAt(m_DirPathSeq.Count - 1);
            }
            else
            {
                // FileIndex reads the current selection. Indexes below SubDirsCount are directory
                // rows, so the current path is pushed before moving into the chosen directory.
                if (FileIndex < SubDirsCount)
                {
                    string DirName = GetFileName(SelectItem);
                    m_DirPathSeq.Add(InnerDirPath);
                    this.SetTopDir(false);
                    // The separator is added only below the root. "\" plus "NC" gives "\NC", and
                    // "\NC" plus "SUB" gives "\NC\SUB".
                    if (InnerDirPath == "\\")
                        InnerDirPath = InnerDirPath + DirName;
                    else
                        InnerDirPath = InnerDirPath + "\\" + DirName;
                }
            }

            if (MultiSelected)
            {
                // Toggles the checkbox. m_FileListView_ItemCheck then resets it for any row that
                // is not a file.
                m_FileListView.Items[SelectItem].Checked = !m_FileListView.Items[SelectItem].Checked;
                if (m_FileSelectedHandler != null) //加載文檔事件
                {
                    if (args.m_SelectItem >= 0)
                    {
                        m_FileSelectedHandler(this, args);
                    }
                }
            }
            else
            {
                if (m_FileSelectedHandler != null) //加載文檔事件
                {
                    if (args.m_SelectItem >= 0)
                    {
                        m_FileSelectedHandler(this, args);
                    }
                }
            }
            if (GetItemType(args.m_SelectItem) != "File")	//選到檔名:開啟檔案
            {
                RefreshFileList();//不是文件類型 刷新
                SetFocus();
            }
        }

        //點擊item時所激發的事件
        public void m_FileListView_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            SelectEventArgs args = new SelectEventArgs(ListViewIndexValue());

            if (m_CursorChangeHandler != null)
            {
                if (args.m_SelectItem > -1)
                {
                    if (Install_Backup.SB.isInternalDisk)
                    {
                        if (args.m_SelectItem == 0)
                        {
                            args.bRestoreDiskC = false;
                            args.bRestoreDiskC = false;
                        }
                        if (args.m_SelectItem == 1)
                        {
                            args.bRestoreDiskC = true;
                        }
                        else if (args.m_SelectItem == 2)
                        {
                            args.bRestoreDiskA = true;
                        }
                    }

                    m_CursorChangeHandler(this, args);
                }
            }

            // The shared mouse callback runs on every selection change, including when the
            // selection is cleared.
            if (MouseHandlerProc != null)
            {
                MouseHandlerProc();
            }
        }

        /// <summary>
        /// Static, so one callback is shared by every OBFileList instance.
        /// </summary>
        public static CustomApi.MouseHandler MouseHandlerProc;	//Add for MOUSE Down handle

        /// <summary>
        /// m_SelectItem is the view row index. Both restore flags stay false unless
        /// m_FileListView_SelectedIndexChanged sets them in internal disk mode.
        /// </summary>
        public class SelectEventArgs : EventArgs
        {
            public bool bRestoreDiskC, bRestoreDiskA;   //for restore internal Diskc
            public int m_SelectItem;
            public SelectEventArgs(int SelectItem)
            {
                m_SelectItem = SelectItem;
            }
        }
    }
}
