/*
 * Displays the modification record as a details list, paging through fixed-size records read
 * backward from the end of the log file. UpdateLogFiles collects the matching paths from the user
 * directory and sorts them. On_Show starts from the last record of the last sorted file.
 * LoadListViewItems then fills a page by seeking to negative offsets from the file end, moving to
 * an earlier file when the current one runs out. FileIndex, SeekIndex, LoadPath and ListCount
 * carry the position between pages, and ScreenKeyDown uses them for Page Down to older records and
 * Page Up to newer ones.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.IO;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_History : ScreenBase
    {
        /// <summary>
        /// Byte length taken for every record: each read seeks a multiple of 140 bytes back from
        /// the file end, so a line of any other length is read from some point other than its
        /// start.
        /// </summary>
        private int DataSize = 140;
        /// <summary>
        /// Rows per page; DataSize * DataPerPage = 3080 bytes is one page of records.
        /// </summary>
        private int DataPerPage = 22;
        private ListView LstLog;
        private FileInfo[] FileArr;
        private System.Collections.Generic.List<string> FileList = new System.Collections.Generic.List<string>();
        /// <summary>
        /// FileIndex selects the entry of FileList being read, and SeekIndex is a negative offset
        /// from that file's end, where -140 is its last record.
        /// </summary>
        private int FileIndex, SeekIndex;
        private string[] LineSpliter = new string[4];
        /// <summary>
        /// Rows placed on the current page, used by Page Up to step back over them.
        /// </summary>
        private int ListCount;
        private string LoadPath;
        private string LineReader;

        public Scr_History() 
            : base() 
        {
        }

        public Scr_History(System.ComponentModel.IContainer container)
        {
            container.Add(this);
        }

        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
            this.CreateScreen();
            this.PreLoad();
        }

        public override void On_Load(System.Object sender, EventArgs e)
        {
        }

        public override void On_Show(System.Object sender, ActionEventArgs e)
        {
            // Rescans the log files on every show and, when any exist, starts at the final record
            // of the last sorted path.
            UpdateLogFiles();
            if (FileArr.Length > 0)
            {
                FileIndex = FileList.Count - 1;
                LoadPath = FileList[FileIndex];
                SeekIndex = -DataSize;
                LoadListViewItems();
            }
            LstLog.Focus();
        }

        /// <summary>
        /// Trace with a 700-byte file of five records and no earlier file: reads happen at -140,
        /// -280, ..., -700. After the fifth read SeekIndex is -840, -840+700&lt;0 and FileIndex is
        /// 0, so ListCount becomes 5 and the loop stops. With an earlier file, filling instead
        /// continues from that file's last record, and LoadPath is left on it.
        /// </summary>
        private void LoadListViewItems()
        {
            LstLog.Items.Clear();
            string ReadPath = LoadPath;
            ListCount = 0;
            while (ListCount < DataPerPage)
            {
                ReadOneData(ReadPath, SeekIndex);
                SeekIndex = SeekIndex - DataSize;
                FileInfo FileSizeChkr = new FileInfo(ReadPath);
                long FileLength = FileSizeChkr.Length;
                if (SeekIndex + FileLength < 0)
                {
                    if (FileIndex > 0)
                    {
                        FileIndex--;
                        ReadPath = FileList[FileIndex];
                        LoadPath = ReadPath;
                        SeekIndex = -DataSize;
                    }
                    else
                    {
                        // Counts the row just read before stopping, so ListCount matches the rows
                        // on this last page.
                        ListCount++;
                        break; //Last Page
                    }
                }
                ListCount++;
            }
        }

        /// <summary>
        /// Opens the file for each record and skips it when the offset lies before the file start;
        /// otherwise it reads the single line beginning at that offset. The line is split on tabs
        /// into date and time, a component key translated through ResMap, the old value and the new
        /// value, matching the four columns.
        /// </summary>
        private void ReadOneData(string ReadPath, int SeekPoint)
        {
            FileStream fileStream = new FileStream(ReadPath, FileMode.Open);
            if (fileStream.Length + SeekPoint < 0)
            {
                fileStream.Close();
                return;
            }
            fileStream.Seek(SeekPoint, SeekOrigin.End);
            using (StreamReader sr = new StreamReader(fileStream))
            {
                LineReader = sr.ReadLine();
                LineSpliter = LineReader.Split('\t');
                ListViewItem Item = new ListViewItem(LineSpliter[0]);
                ListViewItem.ListViewSubItem Value1 = new ListViewItem.ListViewSubItem();
                Value1.Text = ResMap.Lookup(LineSpliter[1]);
                ListViewItem.ListViewSubItem Value2 = new ListViewItem.ListViewSubItem();
                Value2.Text = LineSpliter[2];
                ListViewItem.ListViewSubItem Value3 = new ListViewItem.ListViewSubItem();
                Value3.Text = LineSpliter[3];
                Item.SubItems.Add(Value1);
                Item.SubItems.Add(Value2);
                Item.SubItems.Add(Value3);
                LstLog.Items.Add(Item);
            }
            fileStream.Close();
        }

        public override void InitComponent()
        {
            if (!(isLoaded))
            {
                LstLog = new ListView();
                LstLog.Location = new System.Drawing.Point(0, 0);
                LstLog.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12f * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
                LstLog.Size = new System.Drawing.Size(this.Width, this.Height);
                LstLog.View = View.Details;
                LstLog.FullRowSelect = true;
                LstLog.BackColor = System.Drawing.Color.PapayaWhip;
                LstLog.Columns.Add(ResMap.Lookup("Scr_His_DateTime"), 150, HorizontalAlignment.Left);
                LstLog.Columns.Add(ResMap.Lookup("Scr_His_CompName"), 300, HorizontalAlignment.Left);
                LstLog.Columns.Add(ResMap.Lookup("Scr_His_OldValue"), 90, HorizontalAlignment.Left);
                LstLog.Columns.Add(ResMap.Lookup("Scr_His_NewValue"), 90, HorizontalAlignment.Left);
                LstLog.Name = "LstLog";
                this.Controls.Add(LstLog);
                On_Load(this, null);
            }
        }

        public void CreateScreen()
        {
            this.ScreenName = "Scr_History";
        }

        public override void ScreenKeyDown(System.Object sender, KeyEventArgs e)
        {
            base.ScreenKeyDown(sender, e);
            int FileSize = (DataSize * DataPerPage);
            FileStream FileSizeChkr;
            long FileLength;
            if (FileArr.Length != 0)
            {
                switch (e.KeyData)
                {
                    // Page Down continues from the SeekIndex that LoadListViewItems left behind,
                    // which already points at the next older record. It does nothing once the
                    // first file has no record left at that offset.
                    case Keys.Next: // To shift to previos records
                        FileSizeChkr = new FileStream(LoadPath, FileMode.Open);
                        FileLength = FileSizeChkr.Length;
                        FileSizeChkr.Close();
                        if ((FileIndex == 0) && (FileLength + SeekIndex <= 0))
                        {
                            return;
                        }
                        else
                        {
                            LoadListViewItems();
                        }
                        break;
                    case Keys.Prior: // To shift to next records
                        FileSizeChkr = new FileStream(LoadPath, FileMode.Open);
                        FileLength = FileSizeChkr.Length;
                        FileSizeChkr.Close();
                        // Steps back over the rows just shown plus one more page. After showing
                        // rows 23 to 44 of a 7000-byte file, SeekIndex is -6300, and -6300 +
                        // 22*140 + 3080 = -140 redisplays the newest page.
                        SeekIndex = SeekIndex + ListCount * DataSize + FileSize;
                        // A non-negative offset lies past the current file's end, so it is carried
                        // into the next file in FileList by subtracting that file's length.
                        while ((SeekIndex >= 0) && (FileIndex != FileList.Count - 1))
                        {
                            FileIndex++;
                            LoadPath = FileList[FileIndex];
                            FileStream FileSizeCheck = new FileStream(LoadPath, FileMode.Open);
                            SeekIndex = SeekIndex - (int)FileSizeCheck.Length;
                            FileSizeCheck.Close();
                        }
                        // At the last file, an offset past its final record is clamped back to
                        // -140, so Page Up near the top shows the newest page.
                        if ((FileIndex == (FileList.Count - 1)) && (SeekIndex > -DataSize))
                        {
                            SeekIndex = -DataSize; // Seek Last data point
                        }
                        LoadListViewItems();
                        break;
                    default:
                        break;
                }
            }
        }

        public void UpdateLogFiles()
        {
            FileList.Clear();
            // Collects the paths named ModificationRecord.txt in the user directory and sorts them
            // by full path, so FileIndex, set to the last position, refers to the last sorted
            // entry.
            DirectoryInfo TempInfo = new DirectoryInfo(Paths.Dir.User);
            FileArr = TempInfo.GetFiles("ModificationRecord.txt");
            for (int i = 0; i < FileArr.Length; i++)
            {
                FileList.Add(FileArr[i].FullName);
            }
            this.SeekIndex = -DataSize; // Stay at last
            this.FileIndex = (FileArr.Length - 1); //Select the newest one
            FileList.Sort();
        }
    }
}
