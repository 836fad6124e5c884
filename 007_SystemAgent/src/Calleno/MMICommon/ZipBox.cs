/*
 * A small progress window that zips a list of files into one archive or unpacks an archive into a
 * folder, using SharpZipLib streams. Callers may set the caption and hint with PutTitle and
 * PutContext, then call Compress or Uncompress; each shows the window, advances the bar and
 * percent label once per entry, hides the window again and returns an empty string on success or a
 * message text on failure. Uncompress first counts entries through GetTotalEntry, filters names
 * through FindFolderInList and IsInsideFolder, and creates parent folders before writing each
 * file. The static fetchZipDirList reads an archive without the window and sums entry sizes per
 * top-level folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksums;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class ZipBox : Form
    {
        public ZipBox()
        {
            InitializeComponent();
        }

        #region Design

        private Label Lab_ZipInfo;
        private ProgressBar Zip_ProgressBar;
        private Label Lab_Percent;
        /// <summary>
        /// Builds the three controls by hand and places the window centred horizontally and 50
        /// pixels above the vertical centre of the primary screen; Width there already reflects the
        /// ClientSize set just before.
        /// </summary>
        private void InitializeComponent()
        {
            this.Lab_ZipInfo = new System.Windows.Forms.Label();

            this.Zip_ProgressBar = new System.Windows.Forms.ProgressBar();

            this.Lab_Percent = new System.Windows.Forms.Label();

            this.SuspendLayout();

            this.Lab_ZipInfo.Location = new System.Drawing.Point(4, 24);
            this.Lab_ZipInfo.Name = "Lab_ZipInfo";
            this.Lab_ZipInfo.Size = new System.Drawing.Size(330, 36);
            this.Lab_ZipInfo.Text = "Zip Files";

            this.Zip_ProgressBar.Location = new System.Drawing.Point(12, 66);
            this.Zip_ProgressBar.Name = "Zip_ProgressBar";
            this.Zip_ProgressBar.Size = new System.Drawing.Size(270, 21);

            this.Lab_Percent.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Regular);
            this.Lab_Percent.Location = new System.Drawing.Point(288, 66);
            this.Lab_Percent.Name = "Lab_Percent";
            this.Lab_Percent.Size = new System.Drawing.Size(45, 19);
            this.Lab_Percent.Text = "0%";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.ClientSize = new System.Drawing.Size(332, 114);
            this.Location = new System.Drawing.Point((Screen.PrimaryScreen.Bounds.Width - this.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - this.Height) / 2 - 50);
            this.Controls.Add(this.Lab_Percent);
            this.Controls.Add(this.Zip_ProgressBar);
            this.Controls.Add(this.Lab_ZipInfo);
            this.Name = "CopyBox";
            this.Text = "Zip File.";
            this.ResumeLayout(false);
        }

        #endregion Design


        //Zip 的Form 名稱
        public void PutTitle(string strTitle)
        {
            this.Text = strTitle;
        }

        //Zip 的提示訊息
        public void PutContext(string strContext)
        {
            // The hint stays until changed again, since Compress and Uncompress only reset the
            // percent label.
            this.Lab_ZipInfo.Text = strContext;
        }

        //壓檔
        public string Compress(string[] files, string[] displayfiles, string zipFileName, int level, string strComment)
        {
            // The window is shown before any work so progress is visible, and every exit path,
            // including the catch, hides it again. The result is "" on success, otherwise a
            // warning or "Zip file fail." followed by the exception message.
            this.Show();
            this.Lab_Percent.Text = "0%";
            try
            {
                // The archive folder is the text before the last backslash of zipFileName; with no
                // backslash, LastIndexOf gives -1, Substring throws, and the catch turns that into
                // a "Zip file fail." result.
                string[] filenames = files;
                //判斷容量足夠壓檔
                if (Tools.Disk.GetFreeSpace((zipFileName.Substring(0, zipFileName.LastIndexOf("\\")))) < 1000)
                {
                    this.Hide();
                    return "Warning: Leak memory.";
                }
                // FileMode.Create replaces any existing archive of the same name.
                using (System.IO.FileStream zipFile = new System.IO.FileStream(zipFileName, System.IO.FileMode.Create))
                {
                    using (ZipOutputStream zipStream = new ZipOutputStream(zipFile))
                    {
                        // level goes straight to SharpZipLib, which takes 0 (store only) up to 9
                        // (best compression).
                        zipStream.SetLevel(level);
                        int j = 0;
                        for (int i = 0; i < filenames.Length; i++)
                        {
                            string file = filenames[i];
                            // Entry names come from displayfiles at the same index as files (j
                            // always equals i), so displayfiles must be at least as long as files;
                            // the stored name can differ from the source path.
                            ZipEntry entry = new ZipEntry(displayfiles[j]);
                            zipStream.PutNextEntry(entry);
                            using (System.IO.FileStream fileStream = System.IO.File.Open(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                            {
                                long Size = 0;
                                // Seeking to the end and reading Position gives the file length in
                                // bytes; the stream is rewound before copying.
                                fileStream.Seek(0, System.IO.SeekOrigin.End);
                                Size = fileStream.Position;
                                fileStream.Seek(0, System.IO.SeekOrigin.Begin);
                                // Free space is checked again before each file against its
                                // uncompressed length, on top of the up-front check against 1000.
                                if (Tools.Disk.GetFreeSpace((zipFileName.Substring(0, zipFileName.LastIndexOf("\\")))) < Convert.ToUInt64(Size))
                                {
                                    zipStream.Close();
                                    fileStream.Close();
                                    this.Hide();
                                    return "Warning: Leak memory.";
                                }
                                byte[] buffer = new byte[4096];

                                int sourceBytes;
                                // Copies in 4096-byte chunks until Read returns 0 at end of file.
                                while ((sourceBytes = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    zipStream.Write(buffer, 0, sourceBytes);
                                }
                                fileStream.Close();
                            }
                            j++;
                            // Percent is completed files over the total with integer division: for
                            // 3 files the bar reads 33, 66, then 100.
                            this.Zip_ProgressBar.Value = j * 100 / filenames.Length;
                            this.Lab_Percent.Text = Zip_ProgressBar.Value.ToString() + "%";
                            // Update forces an immediate repaint so the bar and label change while
                            // the loop is still running.
                            this.Update();
                        }
                        //=====PG for comment zip file=====
                        if (strComment.Length != 0)
                            zipStream.SetComment(strComment);
                        // Finish writes the archive's central directory, including the comment,
                        // which is only set when strComment is non-empty.
                        zipStream.Finish();
                        zipStream.Close();
                        zipFile.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                this.Hide();
                string s = "Zip file fail.\n" + ex.Message;
                return s;
            }
            this.Hide();
            return "";
        }


        //判斷目錄是否在清單裡
        private bool FindFolderInList(string unzipFileName, string[] usedFolder)
        {
            // An empty folder list accepts every entry; otherwise an entry is kept when any listed
            // string occurs anywhere in its name, so "Data" also matches "OldData/a.txt".
            if (usedFolder.Length < 1)
                return true;
            for (int i = 0; i < usedFolder.Length; i++)
            {
                string strFolder = usedFolder[i];
                if (unzipFileName.IndexOf(strFolder) > -1)
                    return true;
            }
            return false;
        }
        //解壓縮
        public string Uncompress(string zipFileName, string strTargetDir, string[] usedFolder)
        {
            // Returns "" on success, a free-space warning, or "Unzip file fail." for any
            // exception, including those rethrown from the inner write block; the window is hidden
            // on every path.
            this.Show();
            this.Lab_Percent.Text = "0%";
            try
            {
                using (ZipInputStream s = new ZipInputStream(System.IO.File.OpenRead(zipFileName)))
                {
                    Tools.Disk.Dir.CheckAndCreate(strTargetDir);
                    ZipEntry theEntry;
                    // GetTotalEntry opens the archive a second time and counts all entries, giving
                    // the denominator for the progress percentage.
                    int total = GetTotalEntry(zipFileName);
                    int iCount = 0;
                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        // Entries rejected by the folder filter still count toward progress, so
                        // skipped entries move the bar forward too.
                        if (!this.FindFolderInList(theEntry.Name, usedFolder))
                        {
                            iCount++;
                            continue;
                        }
                        //判斷容量是否足夠解壓縮
                        if (Tools.Disk.GetFreeSpace(strTargetDir) < (ulong)theEntry.Size)
                        {
                            s.Close();
                            this.Hide();
                            return "Warning: Leak memory.";
                        }
                        int size = 4096;
                        byte[] data = new byte[4096];
                        string unzipFileName = theEntry.Name;
                        // Zip names use '/' separators; converting them to '\' lets the name be
                        // joined to strTargetDir and split at its last backslash by
                        // CreateFolderByName.
                        unzipFileName = unzipFileName.Replace("/", "\\");
                        // An entry whose resolved path would land outside strTargetDir, such as
                        // "..\x.txt", is skipped without writing anything.
                        if (!this.IsInsideFolder(strTargetDir, strTargetDir + "\\" + unzipFileName))
                        {
                            iCount++;
                            continue;
                        }
                        // make sure directory is created before attempting to create file
                        this.CreateFolderByName(strTargetDir + "\\" + unzipFileName);
                        // A directory entry ends in a separator, so the CreateFolderByName call
                        // just above has already created it and nothing more is written; only file
                        // entries add to iCount here.
                        if (!theEntry.IsDirectory)
                        {
                            try
                            {
                                using (System.IO.FileStream streamWriter = new System.IO.FileStream(strTargetDir + "\\" + unzipFileName, System.IO.FileMode.Create))
                                {
                                    while (true)
                                    {
                                        // ZipInputStream.Read yields only the current entry's
                                        // decompressed bytes and returns 0 at that entry's end.
                                        size = s.Read(data, 0, data.Length);
                                        if (size > 0)
                                        {
                                            streamWriter.Write(data, 0, size);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    streamWriter.Close();
                                }
                            }
                            catch
                            { throw; }
                            iCount++;
                        }
                        // Same integer percentage as in Compress, using the count from
                        // GetTotalEntry: 4 of 8 entries shows 50%.
                        this.Zip_ProgressBar.Value = iCount * 100 / total;
                        this.Lab_Percent.Text = Zip_ProgressBar.Value.ToString() + "%";
                        this.Update();
                    }
                    s.Close();
                }
            }
            catch (Exception ex)
            {
                this.Hide();
                return "Unzip file fail.";
            }
            this.Hide();
            return "";
        }


        //取得檔案數量
        private int GetTotalEntry(string FileName)
        {
            // Reads through the whole archive once only to count entries, directory entries
            // included.
            int TotalEntry = 0;
            using (ZipInputStream sw = new ZipInputStream(System.IO.File.OpenRead(FileName)))
            {
                while (sw.GetNextEntry() != null)
                {
                    TotalEntry++;
                }
            }
            return TotalEntry;
        }

        //判斷路徑是否位於目錄內
        private bool IsInsideFolder(string strBaseDir, string strPath)
        {
            // GetFullPath collapses ".." segments, so the test uses real locations: base "C:\T"
            // with entry "..\a.txt" resolves to "C:\a.txt", which does not start with "C:\T\". The
            // added trailing backslash keeps a sibling such as "C:\T2" from matching, and case is
            // ignored.
            string fullBase = System.IO.Path.GetFullPath(strBaseDir + "\\");
            if (!fullBase.EndsWith("\\"))
                fullBase += "\\";
            string fullPath = System.IO.Path.GetFullPath(strPath);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates the parent folder of FileName, taken as the text before its last backslash; for
        /// a directory entry "sub\" that is the directory itself.
        /// </summary>
        private void CreateFolderByName(string FileName)
        {
            Calleno.MMICommon.Tools.Disk.Dir.CheckAndCreate(FileName.Substring(0, FileName.LastIndexOf("\\")));
        }

        /// <summary>
        /// One top-level folder of an archive with the summed uncompressed sizes of the entries
        /// counted for it by fetchZipDirList.
        /// </summary>
        public struct FolderSizeInfo
        {
            public string Name;
            public long FolderSize;
        }

        /// <summary>
        /// Returns null when the extension check or the existence check fails, and for any
        /// exception while reading.
        /// </summary>
        public static List<FolderSizeInfo> fetchZipDirList(string zipFileName)
        {
            try
            {
                if (Tools.Disk.File.ExtNotEqu(zipFileName, ".zip") || !System.IO.File.Exists(zipFileName))
                {
                    return null;
                }
                List<FolderSizeInfo> folderdata = new List<FolderSizeInfo>();

                using (ZipInputStream s = new ZipInputStream(System.IO.File.OpenRead(zipFileName)))
                {

                    ZipEntry theEntry;
                    // newFolder is the accumulator for the folder being summed; it moves into
                    // folderdata only when a different, unseen top-level name appears and its size
                    // is above 0.
                    FolderSizeInfo newFolder = new FolderSizeInfo();
                    string tmpName = "";
                    int backslashIndex = 0;
                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        bool chkEntry = false;
                        // Top-level folder name up to the first "\" or "/". An entry at the
                        // archive root has no separator, lies in no folder, and is left out.
                        if (theEntry.Name.IndexOfAny(new char[] { '\\', '/' }) < 0)
                            continue;
                        // The folder name ends at the first backslash if there is one, otherwise
                        // at the first '/'.
                        backslashIndex = theEntry.Name.IndexOf("\\") > -1 ? theEntry.Name.IndexOf("\\") : theEntry.Name.IndexOf("/");


                        // A name already in folderdata or equal to the accumulator's name starts
                        // no new folder; in either case the entry's size is added to newFolder
                        // below.
                        for (int i = folderdata.Count - 1; i >= 0; i--)
                        {
                            if (folderdata[i].Name == theEntry.Name.Substring(0, backslashIndex))
                            {
                                chkEntry = true;
                                break;
                            }
                        }
                        if (!chkEntry && newFolder.Name == theEntry.Name.Substring(0, backslashIndex))
                        {
                            chkEntry = true;
                        }

                        // tmpName keeps the last entry's folder name for the final check after the
                        // loop.
                        tmpName = theEntry.Name.Substring(0, backslashIndex);
                        if (!chkEntry)
                        {
                            if (newFolder.FolderSize > 0)
                            {
                                folderdata.Add(newFolder);
                            }
                            newFolder = new FolderSizeInfo();
                            newFolder.Name = theEntry.Name.Substring(0, backslashIndex);

                        }

                        // Example: "A/x" 10, "A/y" 5, "B/z" 7 sums A to 15, adds A when B starts,
                        // then B holds 7 and is added after the loop.
                        newFolder.FolderSize += theEntry.Size;
                    }

                    bool chkLastEntry = false;
                    // The accumulator is added at the end unless the last entry's folder is
                    // already in folderdata; with no foldered entries at all, this adds one item
                    // with a null name and size 0.
                    for (int i = folderdata.Count - 1; i >= 0; i--)
                    {
                        if (folderdata[i].Name == tmpName.Substring(0, backslashIndex))
                        {
                            chkLastEntry = true;
                            break;
                        }
                    }
                    if (!chkLastEntry)
                    {
                        folderdata.Add(newFolder);
                    }


                    s.Close();
                }
                return folderdata;
            }
            catch (Exception ex)
            {
                return null;
            }

        }


    }
}
