/*
 * Shows the file system in a details-view ListView, one directory at a time, with sorted
 * subdirectories listed first and then files that match a semicolon-separated filter. On_Show
 * stores the directory and filter, and On_Focus resets navigation and loads the listing, so
 * On_Show has to run first to set the filter. Activating a directory pushes the current path and
 * selected row onto stacks, and '..' pops them; popping the last path raises DriverBack instead of
 * relisting. Selection changes raise CursorChange with the full path of a selected file, or an
 * empty name for a directory row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SystemAgent.Properties;

namespace SystemAgent
{
    public class FileListView : System.Windows.Forms.ListView
    {
        public delegate void CursorChangeEventHandler(object sender, SelectEventArgs e);
        public event CursorChangeEventHandler CursorChange;
        public delegate void DriverBackEventHandler(object sender, string currentDriver);
        public event DriverBackEventHandler DriverBack;

        /// <summary>
        /// The values double as indexes into SmallImageList, so their order must match the Add
        /// calls in SetupIcon.
        /// </summary>
        private enum ImgType
        {
            Dir = 0,
            File = 1
        }

        public string m_strCurrentDir;
        private string m_strFilter;
        /// <summary>
        /// m_stackPath holds the directories that '..' returns to, and m_stackSelectedIndex holds
        /// the row selected in each, so going back reselects that row.
        /// </summary>
        private Stack m_stackPath;
        private int m_nLastSelectedItemIndex;
        private Stack<int> m_stackSelectedIndex = new Stack<int>();

        /// <summary>
        /// Rows are all of m_SubDirList followed by all of m_FileList, so an item index below
        /// m_SubDirList.Count is a directory row.
        /// </summary>
        private List<FileInfo> m_FileList = new List<FileInfo>();
        private List<string> m_SubDirList = new List<string>();

        public FileListView()
        {
            InitializeComponent();
            SetupIcon();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ItemActivate += new EventHandler(FileListView_ItemActivate);
            this.SelectedIndexChanged += new EventHandler(FileListView_SelectedIndexChanged);
            this.ForeColor = Color.Black;
            this.BackColor = Color.White;
            this.View = View.Details;
            this.Columns.Add("Name", 320, HorizontalAlignment.Center);
            this.Columns.Add("Size", 100, HorizontalAlignment.Center);
            this.Columns.Add("Date", 138, HorizontalAlignment.Center);
            this.ResumeLayout(false);
        }

        private void SetupIcon()
        {
            this.SmallImageList = new ImageList();
            this.SmallImageList.ImageSize = new Size(25, 25);
            this.SmallImageList.Images.Add(Resources.Folder);
            this.SmallImageList.Images.Add(Resources.File);
        }

        public void On_Show(string strCurrentDir, string strFilter)
        {
            Items.Clear();
            m_strCurrentDir = strCurrentDir;
            m_strFilter = strFilter;
        }

        public void On_Focus(string strCurrentDir)
        {
            m_FileList.Clear();
            m_SubDirList.Clear();
            // A fresh history starts with the given directory as its only entry, so '..' appears
            // in its listing and leads back out through DriverBack.
            m_stackPath = new Stack();
            m_stackSelectedIndex.Clear();
            m_strCurrentDir = strCurrentDir;
            m_stackPath.Push(strCurrentDir);
            BuildAndRefreshFileList(strCurrentDir);
            this.Focus();
            // SetItemFocus does nothing on an empty list but otherwise uses the index without a
            // range check.
            SetItemFocus(0);
        }

        private void SetItemFocus(int nIndex)
        {
            if (Items.Count <= 0)
                return;

            Items[nIndex].Selected = true;
            Items[nIndex].Focused = true;
        }

        private void BuildAndRefreshFileList(string strDir)
        {
            // A missing directory leaves the current items and lists as they were.
            if (!Directory.Exists(strDir))
                return;

            BuildFileList(strDir);
            RefreshFileList(strDir);
        }

        private void BuildFileList(string strDir)
        {
            m_FileList.Clear();
            m_SubDirList.Clear();
            m_strCurrentDir = strDir;

            DirectoryInfo dirInfo = new DirectoryInfo(strDir);
            foreach (DirectoryInfo subDir in dirInfo.GetDirectories())
            {
                m_SubDirList.Add(subDir.Name);
            }
            m_SubDirList.Sort();

            // '..' is offered whenever there is history to go back to, and it is inserted after
            // sorting so it stays first.
            if (m_stackPath.Count >= 1)
            {
                m_SubDirList.Insert(0, "..");
            }

            // An empty filter lists directories only. Each pattern goes to GetFiles separately, so
            // with '*.txt;*.*' a text file is added twice.
            if (m_strFilter.Length > 0)
            {
                string[] filters = m_strFilter.Split(";".ToCharArray());
                for (int i = 0; i < filters.Length; i++)
                {
                    foreach (FileInfo file in dirInfo.GetFiles(filters[i]))
                    {
                        m_FileList.Add(file);
                    }
                }

                FileCompare fileCompare = new FileCompare();
                // Files from all patterns are merged and then sorted by name with string.Compare.
                m_FileList.Sort(fileCompare);
            }
        }

        private void RefreshFileList(string strDir)
        {
            Items.Clear();

            for (int i = 0; i < m_SubDirList.Count; i++)
            {
                AddListItem(ImgType.Dir, m_SubDirList[i], "", "");
            }

            for (int i = 0; i < m_FileList.Count; i++)
            {
                FileInfo file = m_FileList[i];
                // Integer division by 1000 with current-culture grouping, so 1,536,000 bytes shows
                // as '1,536 KB' and 999 bytes as '0 KB'; dates always use the zh-CN short pattern.
                string strSize = string.Format("{0:N0}", file.Length / 1000) + " KB";
                AddListItem(ImgType.File, file.Name, strSize,
                    file.LastWriteTime.ToString("g", System.Globalization.CultureInfo.CreateSpecificCulture("zh-CN")));
            }
        }

        private void AddListItem(ImgType ImageType, string strName, string strSize, string strDate)
        {
            ListViewItem item = new ListViewItem(strName);
            ListViewItem.ListViewSubItem subItemSize = new ListViewItem.ListViewSubItem();
            subItemSize.Text = strSize;
            ListViewItem.ListViewSubItem subItemDate = new ListViewItem.ListViewSubItem();
            subItemDate.Text = strDate;
            item.SubItems.Add(subItemSize);
            item.SubItems.Add(subItemDate);
            item.ImageIndex = (int)ImageType;
            Items.Add(item);
        }

        private void FileListView_ItemActivate(object sender, EventArgs e)
        {
            int nFocusIndex;
            int nSelected = SelectedIndices[0];

            // File rows are ignored; only directory rows, including '..', navigate.
            if (nSelected >= m_SubDirList.Count)
                return;

            if (Items[nSelected].Text == "..")
            {
                // Going up restores the parent path and the row that was selected there, with row
                // 0 when no index was recorded.
                m_strCurrentDir = (string)m_stackPath.Pop();
                m_nLastSelectedItemIndex = m_stackSelectedIndex.Count > 0 ? m_stackSelectedIndex.Pop() : 0;
                // An empty path stack means the start of this view's history was left: DriverBack
                // is raised with the directory On_Focus began from, and the list is not rebuilt;
                // DriverBack has no null check, so a handler must be attached.
                if (m_stackPath.Count == 0)
                {
                    DriverBack(this, m_strCurrentDir);
                    return;
                }
                nFocusIndex = m_nLastSelectedItemIndex;
            }
            else
            {
                m_stackPath.Push(m_strCurrentDir);
                // At the root \ the name is appended directly, giving \Temp; elsewhere a backslash
                // separator is inserted.
                if (m_strCurrentDir == "\\")
                {
                    m_strCurrentDir += Items[nSelected].Text;
                }
                else
                {
                    m_strCurrentDir = m_strCurrentDir + "\\" + Items[nSelected].Text;
                }
                m_nLastSelectedItemIndex = nSelected;
                m_stackSelectedIndex.Push(nSelected);
                // Entering a directory focuses the first row, which is always '..' because the
                // stack is now non-empty.
                nFocusIndex = 0;
            }

            BuildAndRefreshFileList(m_strCurrentDir);
            SetItemFocus(nFocusIndex);
        }

        public void FileListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedIndexCollection indices = SelectedIndices;
            if (indices.Count > 0)
            {
                int nSelected = indices[0];
                SelectEventArgs args = new SelectEventArgs(nSelected);
                // Rows at or past m_SubDirList.Count are files and get the full path; CursorChange
                // is raised without a null check.
                if (nSelected >= m_SubDirList.Count)
                {
                    args.m_SelectFileName = m_strCurrentDir + "\\" + Items[nSelected].Text;
                    CursorChange(this, args);
                    return;
                }
                args.m_SelectFileName = "";
                CursorChange(this, args);
            }
        }

        public class SelectEventArgs : EventArgs
        {
            public int m_SelectItem;
            public string m_SelectFileName;
            public SelectEventArgs(int SelectItem)
            {
                m_SelectItem = SelectItem;
            }
        }

        private class FileCompare : IComparer<FileInfo>
        {
            #region IComparer<FileInfo> Members

            public int Compare(FileInfo x, FileInfo y)
            {
                return string.Compare(x.Name, y.Name);
            }

            #endregion
        }
    }
}
