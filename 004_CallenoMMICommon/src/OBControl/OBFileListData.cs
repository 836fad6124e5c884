/*
 * Lists the files and sub-folders of one folder as a single indexed set of rows for a file
 * browser. Each SetPath, SetFilter and SetPathFilter call stores its settings and rebuilds through
 * buildFileList. That method clears both lists, collects sorted sub-folder names under a leading
 * ".." when sub-folders are shown, and then lets AddFileList fill FileList by filter and the
 * configured sort order. Rows count sub-folders first and files after them, and the Get methods
 * map a row index onto the right list. While listing, names that are not plain ASCII but are
 * detected as ANSI or UTF-8 are renamed on disk to their Unicode form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using static Calleno.MMICommon.Tools.Disk;
using Calleno.OpenCNC;
namespace Calleno.MMICommon.OBControl
{
    #region OBFileListData
    public class OBFileListData
    {
        //檔案屬性
        public List<System.IO.FileInfo> FileList = new List<System.IO.FileInfo>();
        /// <summary>
        /// Sub-folder names, sorted, with ".." inserted at index 0 whenever sub-folders are shown;
        /// row indices below its Count refer to this list.
        /// </summary>
        public List<string> SubDirList = new List<string>();
        /// <summary>
        /// Folder to list; the default is the root of the current drive, and an empty path makes
        /// buildFileList return with both lists empty.
        /// </summary>
        private string m_Path = "\\";
        private string m_Filter = "*.*";
        private bool m_TopFolder = true;
        /// <summary>
        /// Read only by buildFileList and GetFileName; SetShowSubDir does not rebuild, so a change
        /// takes effect at the next path or filter call or buildFileList.
        /// </summary>
        private bool m_ShowSubDir;
        /// <summary>
        /// When set, files carrying the "$1" mark are listed in a group ahead of the rest.
        /// </summary>
        private bool m_bSortByMultiMark;
        public OBFileListData()
        {
        }
        public bool isSortByMultiMark
        {
            get
            {
                return m_bSortByMultiMark;
            }
            set
            {
                m_bSortByMultiMark = value;
            }
        }
        /// <summary>
        /// Setting this property does not rebuild; the flag only affects when GetFileName reports
        /// row 0 as "..".
        /// </summary>
        public bool TopFolder
        {
            get
            {
                return m_TopFolder;
            }
            set
            {
                m_TopFolder = value;
            }
        }
        public int SetShowSubDir(bool ShowSubDir)
        {
            m_ShowSubDir = ShowSubDir;
            return 1;
        }
        /// <summary>
        /// Every setter returns 1 whatever happens; a missing folder leaves the lists empty rather
        /// than failing.
        /// </summary>
        public int SetPath(string DirPath)
        {
            m_Path = DirPath;
            buildFileList();
            return 1;
        }
        public int SetPath(string DirPath, bool IsTopFolder)
        {
            m_TopFolder = IsTopFolder;
            m_Path = DirPath;
            buildFileList();
            return 1;
        }
        /// <summary>
        /// A null filter returns 1 without changing or rebuilding anything.
        /// </summary>
        public int SetFilter(string Filter)
        {
            if (Filter == null)
                return 1;
            m_Filter = Filter;
            buildFileList();
            return 1;
        }
        public int SetFilter(string Filter, bool IsTopFolder)
        {
            if (Filter == null)
                return 1;
            m_TopFolder = IsTopFolder;
            m_Filter = Filter;
            buildFileList();
            return 1;
        }
        /// <summary>
        /// A null path or filter returns without any change; otherwise both are stored before a
        /// single rebuild.
        /// </summary>
        public int SetPathFilter(string DirPath, string Filter)
        {
            if (DirPath == null || Filter == null)
                return 1;
            m_Path = DirPath;
            m_Filter = Filter;
            buildFileList();
            return 1;
        }
        public int SetPathFilter(string DirPath, string Filter, bool IsTopFolder)
        {
            if (DirPath == null || Filter == null)
                return 1;
            m_TopFolder = IsTopFolder;
            m_Path = DirPath;
            m_Filter = Filter;
            buildFileList();
            return 1;
        }

        /// <summary>
        /// Returns true when one of the first five lines contains "$1", and false for shorter files
        /// without it. The file is read with StreamReader's default UTF-8 decoding, and an
        /// exception here escapes to buildFileList's catch.
        /// </summary>
        private bool hasMultiMark(string filename)
        {
            using (StreamReader sr = new StreamReader(filename))
            {
                if (null == sr)
                    return false;
                for (int i = 0; i < 5; i++)
                {
                    if (sr.EndOfStream)
                        return false;
                    if (sr.ReadLine().IndexOf("$1") >= 0)
                        return true;
                }
            }

            return false;
        }

        #region Compare

        /// <summary>
        /// Ascending by name, using culture-sensitive string.Compare.
        /// </summary>
        public class myNameCompare : IComparer<FileInfo>
        {
            public int Compare(FileInfo x, FileInfo y)
            {
                return string.Compare(x.Name, y.Name);
            }
        }

        /// <summary>
        /// Ascending by length in bytes.
        /// </summary>
        public class mySizeCompare : IComparer<FileInfo>
        {
            public int Compare(FileInfo x, FileInfo y)
            {
                if (x.Length > y.Length)
                    return 1;
                else if (x.Length == y.Length)
                    return 0;
                else if (x.Length < y.Length)
                    return -1;

                return 0;
            }
        }

        /// <summary>
        /// Newest first: a later LastWriteTime sorts earlier, the reverse of the other two
        /// comparers, so AddFileList treats ByDate_LateToEarly as the unreversed order.
        /// </summary>
        public class myDateCompare : IComparer<FileInfo>
        {
            public int Compare(FileInfo x, FileInfo y)
            {
                if (x.LastWriteTime > y.LastWriteTime)
                    return -1;
                else if (x.LastWriteTime == y.LastWriteTime)
                    return 0;
                else if (x.LastWriteTime < y.LastWriteTime)
                    return 1;

                return 0;
            }
        }

        #endregion

        public void SortByName(List<FileInfo> filinfo)
        {
            myNameCompare myNC = new myNameCompare();
            filinfo.Sort(myNC);
        }
        public void SortBySize(List<FileInfo> filinfo)
        {
            mySizeCompare mySC = new mySizeCompare();
            filinfo.Sort(mySC);
        }
        public void SortByDate(List<FileInfo> filinfo)
        {
            myDateCompare myDC = new myDateCompare();
            filinfo.Sort(myDC);
        }

        /// <summary>
        /// Splits the filter on ';', drops exact duplicates, and gathers matching files into two
        /// groups: those with the multi mark when seperateMulti is set, and the rest. Each group is
        /// sorted by one comparer, and the reversed sort types then copy both groups backwards. The
        /// marked group always comes first in FileList. Sort types not listed keep the GetFiles
        /// order. Example: marked [a, c] and unmarked [b, d] give c, a, d, b for ByName_ZtoA.
        /// </summary>
        private void AddFileList(DirectoryInfo di, string filter, bool seperateMulti, Calleno.MMICommon.MMIConfig.EFileListSortingType sortType)
        {
            List<FileInfo> fileListNoMulti, FileListMulti;
            fileListNoMulti = new List<FileInfo>();
            FileListMulti = new List<FileInfo>();

            List<string> filelist = new List<string>();

            string[] split = filter.Split(";".ToCharArray());
            foreach (string splitData in split)
            {
                if (filelist.Exists(delegate(string x) { return x == splitData; }))//重複的ID無法加入
                    continue;
                filelist.Add(splitData);
            }
            for (int i = 0; i < filelist.Count; i++)
            {
                string tmp = filelist[i].Trim();

                // The pattern "*." is handled by listing all files and keeping names with no dot,
                // so "README" is kept but "a.nc" is not.
                if (tmp == "*.") //get no ext. files.
                {
                    FileInfo[] files = di.GetFiles("*");
                    for (int k = 0; k < files.Length; k++)
                    {
                        // The renamed FileInfo is stored back so the name test and hasMultiMark
                        // use the Unicode name.
                        files[k] = CheckAndReNameToUnicodeFile(files[k]);
                        FileInfo file = files[k];
                        if (file.Name.IndexOf(".") < 0)
                        {
                            if (seperateMulti
                                && hasMultiMark(di + "\\" + file.Name))
                                FileListMulti.Add(file);
                            else
                                fileListNoMulti.Add(file);
                        }
                    }
                }
                else
                {
                    FileInfo[] files = di.GetFiles(tmp);
                    for (int k = 0; k < files.Length; k++)
                    {
                        files[k] = CheckAndReNameToUnicodeFile(files[k]);
                        FileInfo file = files[k];
                        // Files with extension .1, .2 or .HMF are left out of every normal
                        // pattern; the "*." branch has no such test, but its files have no
                        // extension.
                        if (!Str.Equ(Tools.Disk.File.Ext(file.Name), ".1") &&
                            !Str.Equ(Tools.Disk.File.Ext(file.Name), ".2") &&
                            !Str.Equ(Tools.Disk.File.Ext(file.Name), ".HMF", true))
                        {
                            if (seperateMulti
                                && hasMultiMark(di + "\\" + file.Name))
                                FileListMulti.Add(file);
                            else
                                fileListNoMulti.Add(file);
                        }
                    }
                }
            }
            // The ascending and descending variants of one key use the same comparer; direction is
            // applied in the next switch.
            switch (sortType)
            {
                case Calleno.MMICommon.MMIConfig.EFileListSortingType.ByName_AtoZ:
                case Calleno.MMICommon.MMIConfig.EFileListSortingType.ByName_ZtoA:
                    SortByName(FileListMulti);
                    SortByName(fileListNoMulti);
                    break;
                case Calleno.MMICommon.MMIConfig.EFileListSortingType.ByDate_LateToEarly:
                case Calleno.MMICommon.MMIConfig.EFileListSortingType.ByDate_EarlyToLate:
                    SortByDate(FileListMulti);
                    SortByDate(fileListNoMulti);
                    break;
                case Calleno.MMICommon.MMIConfig.EFileListSortingType.BySize_SmallToBig:
                case Calleno.MMICommon.MMIConfig.EFileListSortingType.BySize_BigToSmall:
                    SortBySize(FileListMulti);
                    SortBySize(fileListNoMulti);
                    break;
            }

            // These three are copied in reverse; ByDate_EarlyToLate is here because myDateCompare
            // already sorts newest first.
            switch (sortType)
            {
                case Calleno.MMICommon.MMIConfig.EFileListSortingType.ByName_ZtoA:
                case Calleno.MMICommon.MMIConfig.EFileListSortingType.ByDate_EarlyToLate:
                case Calleno.MMICommon.MMIConfig.EFileListSortingType.BySize_BigToSmall:
                    for (int i = 0; i < FileListMulti.Count; i++)
                        FileList.Add(FileListMulti[FileListMulti.Count - 1 - i]);
                    for (int i = 0; i < fileListNoMulti.Count; i++)
                        FileList.Add(fileListNoMulti[fileListNoMulti.Count - 1 - i]);
                    break;
                default:
                    for (int i = 0; i < FileListMulti.Count; i++)
                        FileList.Add(FileListMulti[i]);
                    for (int i = 0; i < fileListNoMulti.Count; i++)
                        FileList.Add(fileListNoMulti[i]);
                    break;
            }


        }

        /// <summary>
        /// Both lists are cleared first, so an empty or missing path leaves an empty listing. A
        /// DirectoryNotFoundException during listing shows the disk-not-ready message; any other
        /// exception is swallowed and keeps whatever was added so far.
        /// </summary>
        public void buildFileList()
        {
            try
            {
                FileList.Clear();
                SubDirList.Clear();
                if (m_Path.Length == 0)
                    return;
                if (Directory.Exists(m_Path) == false)
                    return;
                DirectoryInfo di = new DirectoryInfo(m_Path);
                if (m_ShowSubDir == true)
                {
                    DirectoryInfo[] dirsInfo = di.GetDirectories();
                    for (int i = 0; i < dirsInfo.Length; i++)
                    {
                        // Renaming happens before the name is stored, so the list holds the
                        // converted name.
                        dirsInfo[i] = CheckAndReNameToUnicodeDir(dirsInfo[i]);
                        SubDirList.Add(dirsInfo[i].Name);
                    }
                    SubDirList.Sort();
                    // ".." is inserted after sorting so it stays at row 0 whatever the folder
                    // names are.
                    SubDirList.Insert(0, "..");
                }
                // Any filter containing "*.*" is reduced to "*.*" alone; for example, "*.nc;*.*"
                // lists every file through the single pattern.
                if (m_Filter.IndexOf("*.*") >= 0)
                    AddFileList(di, "*.*", this.isSortByMultiMark, Calleno.MMICommon.MMIConfig.FileListSortingType);
                else
                    AddFileList(di, m_Filter, this.isSortByMultiMark, Calleno.MMICommon.MMIConfig.FileListSortingType);
            }
            catch (System.IO.DirectoryNotFoundException )
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::DiskNotReady"));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Renames a folder whose name is not plain ASCII and is detected as ANSI or UTF-8. As in
        /// the file version, only the name is converted. An empty result from CheckAndMove keeps
        /// the old entry.
        /// </summary>
        private DirectoryInfo CheckAndReNameToUnicodeDir(DirectoryInfo DirData)
        {
            string NewFileFullPath = "";
            if (Utility.isStrASCII(DirData.Name))
                return DirData;
            switch (Utility.GetStrEncodeType(DirData.Name))
            {
                case Utility.EStrEncodeType.TYPE_ANSI:
                    NewFileFullPath = DirData.Parent.FullName + "\\" + Utility.StrANSIToUnicode(DirData.Name);
                    NewFileFullPath = Calleno.MMICommon.Tools.Disk.Dir.CheckAndMove(DirData.FullName, NewFileFullPath, EDirectoryOP.NonOverWrite);
                    if (NewFileFullPath.Length != 0)
                        DirData = new DirectoryInfo(NewFileFullPath);
                    break;
                case Utility.EStrEncodeType.TYPE_UTF8:
                    NewFileFullPath = DirData.Parent.FullName + "\\" + Utility.StrUTF8ToUnicode(DirData.Name);
                    NewFileFullPath = Calleno.MMICommon.Tools.Disk.Dir.CheckAndMove(DirData.FullName, NewFileFullPath, EDirectoryOP.NonOverWrite);
                    if (NewFileFullPath.Length != 0)
                        DirData = new DirectoryInfo(NewFileFullPath);
                    break;
            }
            return DirData;
        }

        /// <summary>
        /// Renames a file whose name is not plain ASCII and is detected as ANSI or UTF-8 to its
        /// converted name in the same folder, without overwriting. An empty result from
        /// CheckAndMove keeps the original FileInfo, and names of any other detected type are
        /// returned unchanged.
        /// </summary>
        private FileInfo CheckAndReNameToUnicodeFile(FileInfo FileData)
        {
            string NewFileFullPath = "";
            if (Utility.isStrASCII(FileData.Name))
                return FileData;
            switch (Utility.GetStrEncodeType(FileData.Name))
            {
                case Utility.EStrEncodeType.TYPE_ANSI:
                    NewFileFullPath = FileData.DirectoryName + "\\" + Utility.StrANSIToUnicode(FileData.Name);
                    NewFileFullPath = Calleno.MMICommon.Tools.Disk.File.CheckAndMove(FileData.FullName, NewFileFullPath, EFileOP.NonOverWrite);
                    if (NewFileFullPath.Length != 0)
                        FileData = new FileInfo(NewFileFullPath);
                    break;
                case Utility.EStrEncodeType.TYPE_UTF8:
                    NewFileFullPath = FileData.DirectoryName + "\\" + Utility.StrUTF8ToUnicode(FileData.Name);
                    NewFileFullPath = Calleno.MMICommon.Tools.Disk.File.CheckAndMove(FileData.FullName, NewFileFullPath, EFileOP.NonOverWrite);
                    if (NewFileFullPath.Length != 0)
                        FileData = new FileInfo(NewFileFullPath);
                    break;
            }
            return FileData;
        }

        /// <summary>
        /// Rows below SubDirList.Count, including "..", are "SubDir"; rows past the last file give
        /// an empty string.
        /// </summary>
        public string GetItemType(int Index)
        {
            if (Index >= SubDirList.Count + FileList.Count)
                return "";
            if (Index < SubDirList.Count)
                return "SubDir";
            else
                return "File";
        }

        /// <summary>
        /// Returns the folder or file name for a row, or an empty string past the end or on any
        /// exception.
        /// </summary>
        public string GetFileName(int Index)
        {
            try
            {
                if (Index >= SubDirList.Count + FileList.Count)
                    return "";
                // A non-top folder shows ".." at row 0, which is there only when sub-folders are
                // shown.
                if (Index == 0 && m_TopFolder == false && m_ShowSubDir)
                    return "..";
                if (Index < SubDirList.Count)
                    return SubDirList[Index];
                FileInfo itemInfo = FileList[Index - SubDirList.Count];
                return itemInfo.Name;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Size in bytes as decimal text; folder rows and rows past the end give an empty string.
        /// </summary>
        public string GetFileSize(int Index)
        {
            try
            {
                if (Index < SubDirList.Count || Index >= SubDirList.Count + FileList.Count)
                    return "";
                FileInfo itemInfo = FileList[Index - SubDirList.Count];
                return itemInfo.Length.ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns an array of exactly nLinesNum entries, or null for folder rows, rows past the
        /// end and read failures. For a .zip file every entry holds the archive comment cut at its
        /// first '#'. For other files the entries hold up to nLinesNum leading lines in the code
        /// page from ComponentApi.GetCodePage, and entries past the end of the file stay null; a
        /// 2-line file with nLinesNum 5 gives two lines and three nulls.
        /// </summary>
        public string[] GetFileContent(int Index, int nLinesNum)
        {
            FileInfo itemInfo;

            StreamReader sr = null;
            string[] linedata = new string[nLinesNum];

            try
            {
                if (Index < SubDirList.Count || Index >= SubDirList.Count + FileList.Count)
                    return null;

                itemInfo = FileList[Index - SubDirList.Count];

                if (Str.Equ(itemInfo.Extension, ".zip"))
                {
                    for (int i = 0; i < nLinesNum; i++)
                    {
                        linedata[i] = Calleno.MMICommon.Tools.ZipFunc.GetComment(itemInfo.FullName);

                        int endcomment = linedata[i].IndexOf("#");

                        if (endcomment > -1)
                            linedata[i] = linedata[i].Substring(0, endcomment);
                    }
                }
                else
                {
                    Encoding encoding = Encoding.GetEncoding(ComponentApi.GetCodePage());
                    // The path is built from m_Path and the stored name, which is the name after
                    // any Unicode rename.
                    using (sr = new StreamReader(m_Path + "\\" + itemInfo.Name, encoding))
                    {
                        int i = 0;
                        while (i < nLinesNum)
                        {
                            if (sr == null)
                                break;
                            if (sr.EndOfStream)
                                break;
                            linedata[i] = sr.ReadLine();
                            i++;
                        }
                    }
                }

                return linedata;
            }
            catch
            {
                if (sr != null)
                    sr.Close();
                return null;
            }
        }

        /// <summary>
        /// Last write time as text; .NET replaces the '/' and ':' in this format with the current
        /// culture's date and time separators.
        /// </summary>
        public string GetFileDate(int Index)
        {
            try
            {
                if (Index < SubDirList.Count || Index >= SubDirList.Count + FileList.Count)
                    return "";
                FileInfo itemInfo = FileList[Index - SubDirList.Count];
                return itemInfo.LastWriteTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
            catch
            {
                return "";
            }
        }
        public int FileListLength()
        {
            return FileList.Count;
        }
        public int SubDirsListLength()
        {
            return SubDirList.Count;
        }
        /// <summary>
        /// Total rows, sub-folders (with "..") plus files, matching the index range the Get methods
        /// accept.
        /// </summary>
        public int Length()
        {
            return SubDirList.Count + FileList.Count;
        }

        /// <summary>
        /// Empties both lists without touching the path, filter or flags; the next setter call or
        /// buildFileList fills them again.
        /// </summary>
        public void Clear()
        {
            SubDirList.Clear();
            FileList.Clear();
        }
    }

    #endregion
}
