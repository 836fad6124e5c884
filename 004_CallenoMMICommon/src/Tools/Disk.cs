/*
 * Static helpers for file and directory work on a Windows CE device, where file deletion goes
 * through coredll's DeleteFile. Dir and File wrap System.IO with existence checks, recursive
 * delete and size, numbered non-overwriting moves, CRC name checks and backup-based replacement.
 * The outer class adds free-space, root-device and recursive listing helpers. File.CheckAndRemove
 * and the two-argument File.CheckAndMove report no failure, so SafeCopy and SafeRename judge each
 * step by which files exist afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MI.OpenInstaller;
using System.Windows.Forms;
using OpenNETCF.Diagnostics;

namespace Calleno.MMICommon.Tools
{
    public class Disk
    {
        public class Dir
        {
            static public bool Exists(string strDir)
            {
                return Directory.Exists(strDir);
            }
            static public void CheckAndCreate(string strDir)
            {
                // Directory.CreateDirectory also creates any missing parent directories.
                if (!Directory.Exists(strDir))
                    Directory.CreateDirectory(strDir);
            }
            /// <summary>
            /// Delete the target directory and all of its content.
            /// </summary>
            /// <param name="target_dir">the absolute path of desired directory which was file(s) to be deleted.</param>
            /// <returns></returns>
            static public bool DeleteDirectory(string target_dir)
            {
                bool result = false;
                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);
                FileInfo SriFile;
                foreach (string file in files)
                {
                    SriFile = new FileInfo(file);
                    // Read-only, hidden and system attributes are cleared first so FileInfo.Delete
                    // does not refuse the file.
                    SriFile.Attributes &= ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System);
                    SriFile.Delete();
                }

                foreach (string dir in dirs)
                {
                    DeleteDirectory(dir);
                }

                // Files and subdirectories are already gone, so a non-recursive delete of the
                // empty directory is enough.
                Directory.Delete(target_dir, false);
                return result;
            }
          
            static public void CheckAndRemove(string strDir)
            {
                // Deletes only when present, so a missing directory is not an error.
                if (Directory.Exists(strDir))
                    DeleteDirectory(strDir);
            }

             static public bool CheckAndReCreate(string szDir)
            {
                // The old directory is removed first, then space is checked on the device holding
                // the path.
                CheckAndRemove(szDir);
                ulong freeSpace = Disk.GetFreeSpace(szDir);
                string[] paths = szDir.Split('\\');
                // Requires 2 KB of free space per path segment: '\DiskC\NC\Job' splits into four
                // parts, including the empty one before the leading separator, so 8192 bytes are
                // needed; with less, false is returned and nothing is created.
                ulong size = (ulong)paths.Length;
                if (freeSpace < (2 * 1024 * size))
                {
                    return false;
                }

                Directory.CreateDirectory(szDir);

                return true;
            }

            static public string CheckAndMove(string strSrcDirName,string strDescDirName,EDirectoryOP moveAction)
            {
                string szDesDir = strDescDirName;
                if (Directory.Exists(strSrcDirName))
                {
                    try
                    {
                        // Returns the directory name actually used, or an empty string when the
                        // source is missing or a delete or move throws.
                        switch (moveAction)
                        {
                            case EDirectoryOP.OverWrite:
                                if (Directory.Exists(szDesDir))
                                {
                                    // OverWrite first deletes an existing destination with all its
                                    // content.
                                    Directory.Delete(szDesDir,true);
                                }
                                Directory.Move(strSrcDirName, szDesDir);
                                break;
                            case EDirectoryOP.NonOverWrite:
                                int iDstDirNo = 1;
                                // NonOverWrite tries numbered names built from the original, so
                                // 'Job' becomes 'Job_1', then 'Job_2', skipping names taken by a
                                // file or a directory.
                                while (Directory.Exists(szDesDir) || System.IO.File.Exists(szDesDir))
                                {
                                    szDesDir = strDescDirName + "_" + iDstDirNo.ToString();
                                    iDstDirNo++;
                                }
                                Directory.Move(strSrcDirName, szDesDir);
                                break;
                        }
                        return szDesDir;
                    }
                    catch
                    {
                        return "";
                    }
                }
                else
                    return "";
            }

            static public ulong GetSize(string szSrc)
            {
                DirectoryInfo diSrc = new DirectoryInfo(szSrc);
                return GetSize(diSrc);
            }

            static public ulong GetSize(DirectoryInfo diSrc)
            {
                ulong diSize = 0;
                // A missing directory counts as 0 bytes.
                if (!diSrc.Exists)
                    return diSize;
                
                FileInfo[] sFileInfo = diSrc.GetFiles();
                for (int i = 0; i < sFileInfo.Length; i++)
                {
                    // File lengths are summed here and subdirectory totals below, as unsigned
                    // values.
                    diSize += (ulong)sFileInfo[i].Length;
                }

                DirectoryInfo[] sSubDirs = diSrc.GetDirectories();
                for (int i = 0; i < sSubDirs.Length; i++)
                {
                    diSize += GetSize(sSubDirs[i]);
                }
                return diSize;
            }
        }

        public class File
        {
            /// <summary>
            /// Native file deletion from the Windows CE core library, used by CheckAndRemove.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("coredll.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
            public static extern bool DeleteFile(string path);

            // Methods
            static public string NameAndExt(string strFullFilename)
            {
                return System.IO.Path.GetFileName(strFullFilename);
            }
            static public string Path(string strFullFilename)
            {
                // Keeps the caller's '\' separators where the runtime gives '/'.
                return System.IO.Path.GetDirectoryName(strFullFilename)?.Replace('/', '\\');
            }
            static public string Name(string strFullFilename)
            {
                return System.IO.Path.GetFileNameWithoutExtension(strFullFilename);
            }

            static public string Ext(string strFullFilename)
            {
                return System.IO.Path.GetExtension(strFullFilename);
            }

            static public bool ExtEqu(string szFullFilename, string szExt)
            {
                // GetExtension keeps the leading dot, so szExt is compared in the form '.nc'.
                return Str.Equ(System.IO.Path.GetExtension(szFullFilename), szExt);
            }

            static public bool ExtNotEqu(string szFullFilename, string szExt)
            {
                return Str.NotEqu(System.IO.Path.GetExtension(szFullFilename), szExt);
            }
            public static bool IsValidFilename(string ProgFilename)
            {
                // Backslash and forward slash are rejected, so only a bare name passes, not a
                // path; a space anywhere also fails.
                string[] specialchar = { "\"", "<", ">", "|", ":", "*", "?", "\\", "/", " " };
                for (int i = 0; i < specialchar.Length; i++)
                {
                    if (ProgFilename.IndexOf(specialchar[i]) != -1)
                        return false;
                }
                return true;
            }
            public static bool IsValidExtension(string ProgFilename, string FilenameFilters)
            {
                // A '*.*' anywhere in the filter list accepts every file.
                if (FilenameFilters.IndexOf("*.*") >= 0)
                    return true;

                string[] filter_array = FilenameFilters.Split(";".ToCharArray());
                string ext;
                foreach (string f in filter_array)
                {
                    // Each filter entry contributes its extension, so '*.nc' is compared as '.nc'
                    // against the file's extension.
                    ext = Ext(f);
                    if (File.ExtEqu(ProgFilename, ext))
                    {
                        return true;
                    }
                }

                return false;
            }
            static public bool CheckPattern(string strDir, string strSearchPattern)
            {
                if (!Directory.Exists(strDir))
                    return false;
                // Reports true once any match still exists as a file; a missing directory gives
                // false instead of throwing.
                string[] files = Directory.GetFiles(strDir, strSearchPattern);
                int iIndex = 0;
                while (iIndex < files.Length)
                {
                    string szFile = (string)files[iIndex++];
                    if (System.IO.File.Exists(szFile))
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// Unlike CheckPattern, this does not check the directory first, so a missing directory
            /// makes Directory.GetFiles throw.
            /// </summary>
            static public void DeletePattern(string strDir, string strSearchPattern)
            {
                //     Searches the given path with the given search pattern.
                string[] files = Directory.GetFiles(strDir, strSearchPattern);
                int iIndex = 0;
                while (iIndex < files.Length)
                {
                    string szFile = (string)files[iIndex++];
                    System.IO.File.Delete(szFile);
                }
            }
            static public bool GetCRC(string strFullFileName, ref string strCheckSum)
            {
                if (!System.IO.File.Exists(strFullFileName))
                {
                    strCheckSum = "";
                    return false;
                }
                // Formats the CRC as eight uppercase hex digits padded with zeros: 0x1A2B becomes
                // '00001A2B'.
                strCheckSum = string.Format("{0:X8}", FileCrc32.GetFileCrc32(strFullFileName));
                return true;
            }
            static public bool CheckCRC(string strFullFileName)
            {
                string szCRC = "";
                return CheckCRC(strFullFileName, ref szCRC);
            }
            static public bool CheckCRC(string strFullFileName, ref string strCRC)
            {
                if (!GetCRC(strFullFileName, ref strCRC))
                    return false;
                // The file passes only when its upper-cased full path contains its own CRC text; a
                // missing file fails and leaves strCRC empty.
                if (strFullFileName.ToUpper().IndexOf(strCRC) < 0)
                {
                    return false;
                }
                return true;
            }
            
            static public System.Diagnostics.Process CheckAndExecute(string strFullFileName, string strArgument)
            {
                // Returns null when the file is missing, otherwise the started process.
                if (!System.IO.File.Exists(strFullFileName))
                    return null;
                
                return System.Diagnostics.Process.Start(strFullFileName, strArgument);
            }
            static public void CheckAndRemove(string strFullFileName)
            {
                try
                {
                    // Only exceptions from this call are shown, in a message box; a delete that
                    // merely returns false is not reported.
                    DeleteFile(strFullFileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
            static public void CheckAndMove(string strSrcFullFileName, string strDescFullFileName)
            {
                // The destination directory is created first; any failure of the move, including
                // an existing destination, is swallowed and the source stays where it was.
                Disk.Dir.CheckAndCreate(System.IO.Path.GetDirectoryName(strDescFullFileName));

                if (System.IO.File.Exists(strSrcFullFileName))
                {
                    try
                    {
                        System.IO.File.Move(strSrcFullFileName, strDescFullFileName);
                    }
                    catch
                    {
                    }
                }
                
            }
            static public string CheckAndMove(string strSrcFullFileName, string strDescFullFileName, EFileOP moveAction)
            {
                Disk.Dir.CheckAndCreate(System.IO.Path.GetDirectoryName(strDescFullFileName));
                string szDesFile = strDescFullFileName;
                // Returns the file name actually used, or an empty string when the source is
                // missing or an operation throws.
                if (System.IO.File.Exists(strSrcFullFileName))
                {
                    try
                    {
                        switch (moveAction)
                        {
                            case EFileOP.OverWrite:
                                if (System.IO.File.Exists(szDesFile))
                                {
                                    System.IO.File.Delete(szDesFile);
                                }
                                System.IO.File.Move(strSrcFullFileName, szDesFile);
                                break;
                            case EFileOP.NonOverWrite:
                                string szDir = System.IO.Path.GetDirectoryName(szDesFile);
                                string szFilenameNoExt = System.IO.Path.GetFileNameWithoutExtension(szDesFile);
                                string szExt = System.IO.Path.GetExtension(szDesFile);

                                int iDstFileNo = 1;
                                // Numbered names keep the extension: '\DiskC\NC\a.nc' becomes
                                // '\DiskC\NC\a_1.nc', then 'a_2.nc', until neither a file nor a
                                // directory has that name.
                                while (System.IO.File.Exists(szDesFile) || Directory.Exists(szDesFile))
                                {
                                    szDesFile = szDir+"\\" + szFilenameNoExt + "_" + iDstFileNo.ToString();
                                    if (szExt.Length != 0) 
                                        szDesFile = szDesFile + szExt;
                                    iDstFileNo++;
                                }
                                System.IO.File.Move(strSrcFullFileName, szDesFile);
                                break;
                        }
                        return szDesFile;
                    }
                    catch
                    {
                        return "";
                    }
                }
                else
                    return "";
            }
            static public void SetHidden(string strFullFileName)
            {
                FileInfo fInfo = new FileInfo(strFullFileName);
                // Sets Hidden as the only attribute, replacing others such as ReadOnly, unless
                // Hidden alone is already set.
                if (fInfo.Attributes != FileAttributes.Hidden)
                {
                    fInfo.Attributes = FileAttributes.Hidden;
                }
            }
            static public bool SafeCopy(string strSrcFile, string strDesFile)
            {
                bool bl_ret = true;
                try
                {
                    // Only this copy can throw; a new copy that cannot be moved into place returns
                    // false below.
                    System.IO.File.Copy(strSrcFile, strDesFile + ".bak", true);
                    // Removes any old .bak2 first because the two-argument CheckAndMove cannot
                    // move onto an existing file.
                    Disk.File.CheckAndRemove(strDesFile + ".bak2");
                    // The current file is set aside as .bak2, then the new copy is moved into
                    // place.
                    Disk.File.CheckAndMove(strDesFile, strDesFile + ".bak2");
                    Disk.File.CheckAndMove(strDesFile + ".bak", strDesFile);
                    // A .bak still present means the move into place failed, so the old file is
                    // moved back from .bak2 and the leftover copy is removed.
                    if (System.IO.File.Exists(strDesFile + ".bak"))
                    {
                        Disk.File.CheckAndMove(strDesFile + ".bak2", strDesFile);
                        Disk.File.CheckAndRemove(strDesFile + ".bak");
                        return false;
                    }
                    Disk.File.CheckAndRemove(strDesFile + ".bak2");
                }
                catch
                {
                    bl_ret = false;
                }
                return bl_ret;
            }

            static public void SafeRename(string szNewFile, string szDstFile)
            {
                if (!System.IO.File.Exists(szNewFile))
                    return;

                // The old file is parked under its name plus 'tmp', so 'a.nc' becomes 'a.nctmp',
                // while the new file takes its name; any earlier temp file is removed first.
                string szTmpReName = szDstFile + "tmp";

                Disk.File.CheckAndRemove(szTmpReName);
                Disk.File.CheckAndMove(szDstFile, szTmpReName);
                Disk.File.CheckAndMove(szNewFile, szDstFile);
                Disk.File.CheckAndRemove(szTmpReName);
            }
            static public ulong GetSize(string szSrc)
            {
                FileInfo fiSrc = new FileInfo(szSrc);
                if (!fiSrc.Exists)
                    return 0;
                else
                    return ((ulong)fiSrc.Length);
            }
            static public System.Version GetVersion(string szFile)
            {
                if (!System.IO.File.Exists(szFile))
                    return new Version(0, 0, 0, 0);
                FileVersionInfo v = OpenNETCF.Diagnostics.FileVersionInfo.GetVersionInfo(szFile);
                return new Version(v.FileMajorPart, v.FileMinorPart, v.FileBuildPart, v.FilePrivatePart);
            }
            static public bool CopyFile(string szSrcFile, string szDstFile, bool bRemoveSrc, bool bSafe)
            {
                FileInfo srcFile = new FileInfo(szSrcFile);
                FileInfo dstFile = new FileInfo(szDstFile);
                // The same-path check compares the strings as given, so two spellings of one path
                // are not caught.
                if (!System.IO.File.Exists(szSrcFile) || (szSrcFile == szDstFile))
                {
                    return false;
                }
                if (System.IO.File.Exists(szDstFile))
                {
                    // An existing destination is replaced through SafeCopy when bSafe is set, or
                    // overwritten directly otherwise.
                    if (bSafe)
                    {
                        if (!SafeCopy(srcFile.FullName, dstFile.FullName))
                        {
                            return false;
                        }
                    }
                    else
                        System.IO.File.Copy(srcFile.FullName, dstFile.FullName, true);
                }
                else
                {
                    // For a new destination the directory is created first, using the nested Path
                    // helper.
                    Dir.CheckAndCreate(Path(szDstFile));
                    System.IO.File.Copy(srcFile.FullName, dstFile.FullName);
                }

                // The source is deleted only after a successful copy.
                if (bRemoveSrc)
                    Disk.File.CheckAndRemove(srcFile.FullName);
                return true;
            }
        }
        #region Member Function
        #region DirOp
        /// <summary>
        /// Check if disk have enough space to save file in dir or not.
        /// </summary>
        /// <param name="strDir">Directroy where intends to save file.</param>
        /// <param name="strFile">full path of file.</param>
        /// <returns></returns>
        public static bool CheckSpace(string strDir, string strFile)
        {
            /* Get file size. */
            FileInfo fInfo = new FileInfo(strFile);
            // Compares the file's size with the free space of the device holding strDir; a missing
            // file throws from FileInfo.Length.
            if ((ulong)fInfo.Length > GetFreeSpace(strDir))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Get Freespace of a folder.
        /// </summary>
        /// <param name="szDir"></param>
        /// <returns></returns>
        public static ulong GetFreeSpace(string szDir)
        {
            // Null or empty paths, and failed queries, give 0 free bytes.
            if ((szDir == null) || (szDir.Length == 0))
                return (0);
            bool isSuccess;
            ulong ulFreeBytesAvailable = 0, lpTotalNumberOfBytes = 0, lpTotalNumberOfFreeBytes = 0;
            string szRootDisk = "";
            szRootDisk = GetRootDisk(szDir);
            isSuccess = WinApi.GetDiskFreeSpaceEx(szRootDisk, ref ulFreeBytesAvailable, ref lpTotalNumberOfBytes,ref lpTotalNumberOfFreeBytes);
            // Returns the total free bytes on the disk, the third value of GetDiskFreeSpaceEx,
            // rather than the bytes available to the caller.
            if (isSuccess)
                return lpTotalNumberOfFreeBytes;
            else
                return 0UL;
        }

        /// <summary>
        /// To get the root of a directory.
        /// </summary>
        /// <param name="szPath"></param>
        /// <returns></returns>
        public static string GetRootDisk(string szPath)
        {
            if ((szPath == null) || (szPath.Length == 0))
                return "";
            // Paths under \Network are returned whole rather than reduced to a root.
            if (szPath.StartsWith("\\Network", StringComparison.OrdinalIgnoreCase))
                return szPath;

            string strReturn = "";
            string strCEdisk = "";
            strReturn = Path.GetFullPath(szPath);
            // Reduces the full path to its first segment, so '\DiskC\NC\a.nc' gives '\DiskC'.
            strCEdisk = GetCEDevice(strReturn);

            return strCEdisk;
        }
        private static string GetCEDevice(string szPath)
        {
            string szFull = "";
            try
            {
                // A path that GetFullPath rejects leaves szFull empty, which the check below turns
                // into an empty result.
                szFull = Path.GetFullPath(szPath);
            }
            catch
            {
            }
            
            if (!szFull.StartsWith("\\") && !szFull.StartsWith("/"))
                return "";

            string[] szSplit = szFull.Split('\\', '/');
            // szFull starts with a separator, so the split has at least two parts; an empty second
            // part, as for '\' alone, gives an empty string.
            if (szSplit[1].Length == 0)
                return "";

            return "\\"+szSplit[1];
        }
        #endregion DirOp

        #region FileOp
        /// <summary>
        /// Get all files array list and return.
        /// </summary>
        /// <param name="szSrcDir">Intent to search directroy.</param>
        /// <param name="szFileList">file list result.</param>
        public static void GetAllSubFiles(List<string> szFileList,string szSrcDir)
        {
            DirectoryInfo diSrc = new DirectoryInfo(szSrcDir);
            if (!diSrc.Exists)
                return ;
            FileInfo [] sFileInfo = diSrc.GetFiles();
            for(int i=0;i<sFileInfo.Length;i++)
            {
                // Files with the .HMF extension are left out; paths are built from szSrcDir as
                // passed, not from full names.
                if(Str.NotEqu(sFileInfo[i].Extension, ".HMF"))
                    szFileList.Add(szSrcDir + "\\" + sFileInfo[i].Name);
            }
            DirectoryInfo[] sSubDirs = diSrc.GetDirectories();
            for (int i = 0; i < sSubDirs.Length; i++)
            {
                // Recurses depth-first and appends to the caller's list without clearing it.
                GetAllSubFiles(szFileList, szSrcDir + "\\" + sSubDirs[i].Name);
            }
        }
        public static void FetchFileList(List<string> szDstList, string szSrcDir)
        {
            GetAllSubFiles(szDstList, szSrcDir);
        }
        #endregion FileOp

        #region GetSize
        public static ulong GetSize(string szSrc)
        {
            // A path that is neither a directory nor an existing file gives 0.
            if (Directory.Exists(szSrc))
                return Dir.GetSize(szSrc);
            else
                return File.GetSize(szSrc);
        }

        /// <summary>
        /// Get a list of file/directory's size.
        /// </summary>
        /// <param name="szSrcList"></param>
        /// <returns></returns>
        public static ulong GetSize(List<string> szSrcList)
        {
            ulong iSize = 0;
            for (int i = 0; i < szSrcList.Count; i++)
            {
                // Entries are summed independently, so a directory and a file inside it that are
                // both listed each add their own size.
                iSize += GetSize(szSrcList[i]);
            }
            return iSize;
        }
        #endregion GetSize
        #endregion Member Function

        /// <summary>
        /// Selects between replacing an existing destination directory and picking a numbered free
        /// name in Dir.CheckAndMove.
        /// </summary>
        public enum EDirectoryOP
        {
            OverWrite,
            NonOverWrite
        }

        /// <summary>
        /// The same choice for files in File.CheckAndMove.
        /// </summary>
        public enum EFileOP
        {
            OverWrite,
            NonOverWrite
        }
    }
}
