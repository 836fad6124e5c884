/*
 * Shows a small progress window while it writes a zip archive from a list of files or extracts one
 * into a folder, using SharpZipLib streams and 4 KB copy buffers. Compress and Uncompress each
 * show the form, update the bar and percent label as entries finish, hide it again, and return an
 * empty string on success or a localized message on failure; free disk space is checked for each
 * file. Extraction counts the entries in a separate pass first, filters them by optional folder
 * names and skips any entry whose path resolves outside the target folder. fetchZipDirList, which
 * needs no form, sums entry sizes per top-level folder.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Calleno.MMICommon
{
    public class ZipBox : Form
    {
        private System.Windows.Forms.Label Lab_ZipInfo;
        private System.Windows.Forms.ProgressBar Zip_ProgressBar;
        private System.Windows.Forms.Label Lab_Percent;
        public ZipBox()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Lab_ZipInfo = new System.Windows.Forms.Label();
            this.Zip_ProgressBar = new System.Windows.Forms.ProgressBar();
            this.Lab_Percent = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // Lab_ZipInfo
            //
            this.Lab_ZipInfo.Location = new System.Drawing.Point(4, 24);
            this.Lab_ZipInfo.Name = "Lab_ZipInfo";
            this.Lab_ZipInfo.Size = new System.Drawing.Size(330, 36);
            this.Lab_ZipInfo.Text = "Zip Files";
            //
            // Zip_ProgressBar
            //
            this.Zip_ProgressBar.Location = new System.Drawing.Point(12, 66);
            this.Zip_ProgressBar.Name = "Zip_ProgressBar";
            this.Zip_ProgressBar.Size = new System.Drawing.Size(270, 21);
            //
            // Lab_Percent
            //
            this.Lab_Percent.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.Lab_Percent.Location = new System.Drawing.Point(288, 66);
            this.Lab_Percent.Name = "Lab_Percent";
            this.Lab_Percent.Size = new System.Drawing.Size(45, 19);
            this.Lab_Percent.Text = "0%";
            //
            // CopyBox
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.ClientSize = new System.Drawing.Size(332, 114);
            this.Location = new System.Drawing.Point((Screen.PrimaryScreen.Bounds.Width - this.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - this.Height) / 2 - 50);
            this.Controls.Add(this.Lab_Percent);
            this.Controls.Add(this.Zip_ProgressBar);
            this.Controls.Add(this.Lab_ZipInfo);
            this.Name = "CopyBox";
            this.Text = ResMap.Lookup("MMI::ZipFile");
            this.ResumeLayout(false);

        }

        public void PutTitle(string strTitle)
        {
            this.Text = strTitle;
        }
        /// <summary>
        /// Sets the descriptive text above the bar; Compress and Uncompress do not change it.
        /// </summary>
        public void PutContext(string strContext)
        {
            Lab_ZipInfo.Text = strContext;
        }

        #region " Zip "
        /// <summary>
        /// 壓縮檔案
        /// </summary>
        /// <param name="files"> 檔案集合 </param>
        /// <param name="displayfiles"> 壓縮檔內的檔案名稱</param>
        /// <param name="zipFileName"> 欲壓縮路徑 如 C:\TEST.rar </param>
        public string Compress(string[] files, string[] displayfiles, string zipFileName, int level, string strComment)
        {
            // Show does not block; the work runs on the calling thread, and the Update calls below
            // repaint the form as progress changes.
            Show();
            Lab_Percent.Text = "0%";
            try
            {
                string[] filenames = files;
                // The directory part of zipFileName is everything before its last backslash; a
                // path without one makes Substring throw, and the catch turns that into the
                // failure message.
                if (Disk.GetFreeSpace(zipFileName.Substring(0, zipFileName.LastIndexOf("\\"))) < 1000)
                {
                    this.Hide();
                    return ResMap.Lookup("MMI::Common::LeakMemory");
                }                
                // FileMode.Create replaces any existing archive of the same name.
                using (FileStream fs = new FileStream(zipFileName, FileMode.Create))
                using (ZipOutputStream zipinto = new ZipOutputStream(fs))
                {
                    zipinto.SetLevel(level);


                    // 創建每一個檔案 (檔案,資料夾路徑)

                    int displayindex = 0;
                    for (int i = 0; i < filenames.Length; i++)
                    {
                        string str = filenames[i];
                        // Entry names come from displayfiles in step with files, so displayfiles
                        // needs at least as many items as files.
                        ZipEntry entry = new ZipEntry(displayfiles[displayindex]);
                        zipinto.PutNextEntry(entry);

                        using (FileStream fs1 = new FileStream(str, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                        {
                            long fsSize = 0;
                            // The file length is found by seeking to the end, then the stream is
                            // rewound before copying.
                            fs1.Seek(0, SeekOrigin.End);
                            fsSize = fs1.Position;
                            fs1.Seek(0, SeekOrigin.Begin);
                            if (Disk.GetFreeSpace(zipFileName.Substring(0, zipFileName.LastIndexOf("\\"))) < Convert.ToUInt64(fsSize))
                            {
                                // The archive written so far is closed and left in place, and the
                                // low-space message is returned.
                                zipinto.Close();
                                fs1.Close();
                                this.Hide();
                                return ResMap.Lookup("MMI::Common::LeakMemory");
                            }
                            byte[] buffer = new byte[1024 * 4];
                            int size = 0;
                            while ((size = fs1.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                zipinto.Write(buffer, 0, size);
                            }
                            fs1.Close();
                        }
                        displayindex++;

                        // Progress is the share of files done, in whole percent: with 3 files it
                        // reads 33, 66 and then 100.
                        Zip_ProgressBar.Value = displayindex * 100 / filenames.Length;
                        Lab_Percent.Text = Zip_ProgressBar.Value.ToString() + "%";
                        this.Update();
                    }
                    // 如果註解不為空則設定壓縮檔註解
                    if (strComment.Length != 0)
                    {
                        zipinto.SetComment(strComment);
                    }
                    // Finish writes the archive's central directory before the streams are closed.
                    zipinto.Finish();
                    zipinto.Close();
                    fs.Close();
                }

                this.Hide();
                return "";

            }
            catch (System.Exception exc)
            {
                // Any exception, including a missing source file or a null comment, hides the form
                // and returns the localized failure text followed by the exception message.
                this.Hide();
                string errmsg = ResMap.Lookup("MMI::ZipFileFail") + "\n" + exc.Message;
                return errmsg;
            }
        }

        /// <summary>
        /// 檢查是否為指定的MC資料夾
        /// </summary>
        /// <param name="unzipFileName"></param>
        /// <param name="usedFolder"></param>
        /// <returns></returns>
        private bool FindFolderInList(string unzipFileName, string[] usedFolder)
        {
            // A null or empty list accepts every entry; otherwise an entry matches when any listed
            // name occurs anywhere in its name, so "MC1" also matches "MC10/x".
            if (usedFolder == null) return true;
            if (usedFolder.Length < 1)
            {
                return true;
            }
            for (int i = 0; i < usedFolder.Length; i++)
            {
                string strTemp = usedFolder[i];
                if (unzipFileName.IndexOf(strTemp) > -1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 解壓縮檔案
        /// </summary>
        /// <param name="zipFileName"></param>
        /// <param name="strTargetDir"></param>
        /// <param name="usedFolder"></param>
        /// <returns></returns>
        public string Uncompress(string zipFileName, string strTargetDir, string[] usedFolder)
        {
            
            Show();
            Lab_Percent.Text = "0%";
            try
            {
                using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipFileName)))
                {
                    // 確認zip檔裡確實有檔案後, 再創造出路徑
                    Disk.Dir.CheckAndCreate(strTargetDir);

                    // 宣告entry 來撈出每一個檔
                    ZipEntry theEntry;
                    // 用來撈出每一個檔
                    int totalentry = GetTotalEntry(zipFileName);
                    // count includes skipped entries, so the bar shows position in the archive
                    // rather than bytes written; directory entries that pass the filter update the
                    // bar without adding to count.
                    int count = 0;
                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        if (!FindFolderInList(theEntry.Name, usedFolder))
                        {
                            //不是
                            count++;
                        }
                        else
                        {
                            //有找到             
                            if (Disk.GetFreeSpace(strTargetDir) < (ulong)theEntry.Size)
                            {
                                // The whole extraction stops when the target drive has less free
                                // space than this entry's stated size; files already written stay
                                // in place.
                                s.Close();
                                this.Hide();
                                return ResMap.Lookup("MMI::Common::LeakMemory");
                            }

                            int size = 4096;
                            byte[] data = new byte[4096];
                            // Zip paths use forward slashes; they are turned into backslashes
                            // before the Windows path is built.
                            string strFileName = theEntry.Name.Replace("/", "\\");
                            // Entries that would land outside strTargetDir, for example through
                            // ".." segments, are skipped but still counted.
                            if (!IsInsideFolder(strTargetDir, strTargetDir + "\\" + strFileName))
                            {
                                count++;
                                continue;
                            }
                            // Creates the folder that will hold the entry; for a directory entry
                            // such as "a/b/" the trailing backslash makes this the directory
                            // itself.
                            CreateFolderByName(strTargetDir + "\\" + strFileName);
                            if (!theEntry.IsDirectory)
                            {
                                try
                                {
                                    using (FileStream streamWriter = new FileStream(strTargetDir + "\\" + strFileName, FileMode.Create))
                                    {
                                        while (true)
                                        {
                                            // Read returns only the current entry's bytes and 0 at
                                            // its end, which ends the loop.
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
                                count++;
                            }

                            // With 4 entries, the bar shows 50 after the second counted one;
                            // totalentry is at least 1 whenever this runs, because it counts the
                            // same archive.
                            Zip_ProgressBar.Value = count * 100 / totalentry;
                            Lab_Percent.Text = Zip_ProgressBar.Value.ToString() + "%";
                            this.Update();
                        }
                    }
                    s.Close();
                }
            }
            catch (System.Exception)
            {
                // Any failure, including one thrown while writing a file, returns only the generic
                // unzip failure text, without the exception message.
                this.Hide();
                return ResMap.Lookup("MMI::UnZipFileFail");
            }
            this.Hide();
            return "";
        }

        private static bool IsInsideFolder(string baseDir, string path)
        {
            // A trailing backslash is added to the base, so a sibling such as "C:\Data2" is not
            // taken as inside "C:\Data"; the comparison ignores case.
            string root = Path.GetFullPath(baseDir + "\\");
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 獲取檔案總數
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        private int GetTotalEntry(string FileName)
        {
            // The whole archive is read once just to count entries, so Uncompress opens the file
            // twice.
            int i = 0;
            using (ZipInputStream s = new ZipInputStream(File.OpenRead(FileName)))
            {
                while ((s.GetNextEntry()) != null)
                {
                    i++;
                }
            }
            return i;
        }

        /// <summary>
        /// 遞迴創建檔案夾以及其下所有檔案夾
        /// </summary>
        /// <param name="FileName"></param>
        private void CreateFolderByName(string FileName)
        {
            // The part before the last backslash is the containing folder; Uncompress always
            // passes a path built from the target folder and a backslash.
            string strPath = FileName.Substring(0, FileName.LastIndexOf("\\"));
            //判斷路徑是否存在,不存在則創建
            Disk.Dir.CheckAndCreate(strPath);
        }

        /// <summary>
        /// One top-level folder of an archive and the total uncompressed size, from ZipEntry.Size,
        /// of the entries under it.
        /// </summary>
        public struct FolderSizeInfo
        {
            public string Name;
            public long FolderSize;
        }

        public static List<FolderSizeInfo> fetchZipDirList(string zipFileName)
        {
            try
            {
                // Returns null for a name without the .zip extension, for a missing file and,
                // through the catch, for any read error.
                if (Disk.File.ExtNotEqu(zipFileName, ".zip") || !File.Exists(zipFileName)) return null;

                List<FolderSizeInfo> fsInfoList = new List<FolderSizeInfo>();

                using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipFileName)))
                {
                    // 用來撈出每一個檔
                    ZipEntry theEntry;
                    // infoItem is the folder being summed; it enters the list only when a later
                    // entry starts a different folder, or at the end.
                    FolderSizeInfo infoItem = new FolderSizeInfo();
                    string lastName = "";
                    int index = 0;

                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        bool foundItem = false;
                        // The top-level folder name ends at the first backslash, or else at the
                        // first slash. An entry with neither lies at the root, in no folder, and is
                        // left out.
                        if (theEntry.Name.IndexOfAny(new char[] { '\\', '/' }) < 0)
                            continue;
                        // index is the length of the top-level folder name: for "Prog\a.nc" it is
                        // 4, and the folder is "Prog".
                        index = theEntry.Name.IndexOf("\\") > -1 ? theEntry.Name.IndexOf("\\") : theEntry.Name.IndexOf("/");

                        // An entry counts as found when its folder is already in the list or is
                        // the one in infoItem; either way its size is added to infoItem below.
                        for (int i = fsInfoList.Count - 1; i >= 0; --i)
                        {
                            if (fsInfoList[i].Name == theEntry.Name.Substring(0, index))
                            {
                                foundItem = true;
                                break;
                            }
                        }
                        if (!foundItem)
                        {
                            if (infoItem.Name == theEntry.Name.Substring(0, index))
                            {
                                foundItem = true;
                            }
                        }

                        lastName = theEntry.Name.Substring(0, index);

                        if (!foundItem)
                        {
                            // A folder whose summed size is 0 is dropped when the next folder
                            // starts.
                            if (infoItem.FolderSize > 0)
                            {
                                fsInfoList.Add(infoItem);
                            }
                            infoItem = new FolderSizeInfo();
                            infoItem.Name = theEntry.Name.Substring(0, index);
                        }
                        infoItem.FolderSize += theEntry.Size;
                    }

                    bool foundLast = false;
                    for (int i = fsInfoList.Count - 1; i >= 0; --i)
                    {
                        // lastName already has length index, so Substring returns it whole, and
                        // the last folder is added unless the list already holds it; with no
                        // folder entries at all, the default infoItem is added with a null name
                        // and size 0.
                        if (fsInfoList[i].Name == lastName.Substring(0, index))
                        {
                            foundLast = true;
                            break;
                        }
                    }

                    if (!foundLast)
                    {
                        fsInfoList.Add(infoItem);
                    }
                }


                return fsInfoList;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
