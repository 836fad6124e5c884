/*
 * Static helpers for disk and file work: free-space and size queries, recursive file listing,
 * creating, moving, deleting and copying directories and files, name parsing, extension checks and
 * CRC checks. The nested Dir and File classes share no state, and the higher-level helpers are
 * built on the lower ones: File.SafeCopy, SafeRename and CopyFile chain CheckAndRemove and
 * CheckAndMove. The move helpers take their overwrite choice as EDirectoryOP or EFileOP. Most
 * failures come back as 0, an empty string or false, but several methods, such as DeleteDirectory,
 * FetchFileList and DeletePattern, let System.IO exceptions escape.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Calleno.MMICommon.Tools
{
	public class Disk
	{
		public enum EDirectoryOP : int
		{
			OverWrite = 0,
			NonOverWrite = 1,
		}

		public enum EFileOP : int
		{
			OverWrite = 0,
			NonOverWrite = 1,
		}

		/// <summary>
		/// Asks Win32 GetDiskFreeSpaceEx about the volume that holds strDir and returns the total
		/// free bytes on that volume, not the quota-limited count available to the caller. A failed
		/// call reads as 0 bytes free.
		/// </summary>
		public static ulong GetFreeSpace(string strDir)
		{
			ulong ulFreeBytesAvailable = 0;
			ulong ulTotalBytes = 0;
			ulong ulTotalFreeBytes = 0;

			bool bResult = WinApi.GetDiskFreeSpaceEx(strDir, ref ulFreeBytesAvailable, ref ulTotalBytes, ref ulTotalFreeBytes);
			if (bResult)
				return ulTotalFreeBytes;

			return 0;
		}

		/// <summary>
		/// Returns false when strFile is larger than the free space under strDir. A failed space
		/// query gives 0, so any non-empty file then fails the check. FileInfo.Length throws if
		/// strFile does not exist.
		/// </summary>
		public static bool CheckSpace(string strDir, string strFile)
		{
			System.IO.FileInfo fiFile = new System.IO.FileInfo(strFile);
			if ((ulong)fiFile.Length > GetFreeSpace(strDir))
				return false;

			return true;
		}

		/// <summary>
		/// Walks the tree depth-first, adding each directory's own files before recursing into its
		/// subdirectories. Only full paths whose extension is not ".HMF" are added. szDstList is
		/// never cleared, so repeated calls accumulate, and a missing directory adds nothing.
		/// </summary>
		public static void FetchFileList(List<string> szDstList, string szSrcDir)
		{
			System.IO.DirectoryInfo diSrc = new System.IO.DirectoryInfo(szSrcDir);
			if (!diSrc.Exists)
				return;

			System.IO.FileInfo[] fiFiles = diSrc.GetFiles();
			for (int i = 0; i < fiFiles.Length; i++)
			{
				if (Str.NotEqu(fiFiles[i].Extension, ".HMF"))
				{
					szDstList.Add(fiFiles[i].FullName);
				}
			}

			System.IO.DirectoryInfo[] diSubDirs = diSrc.GetDirectories();
			for (int i = 0; i < diSubDirs.Length; i++)
			{
				FetchFileList(szDstList, diSubDirs[i].FullName);
			}
		}

		/// <summary>
		/// Chooses the directory branch only for an existing directory. Anything else goes to the
		/// file branch, which returns 0 for a path that does not exist.
		/// </summary>
		public static ulong GetSize(string szSrc)
		{
			if (System.IO.Directory.Exists(szSrc))
				return Disk.Dir.GetSize(szSrc);

			return Disk.File.GetSize(szSrc);
		}

		/// <summary>
		/// Sums the sizes of the listed paths; entries that do not exist add 0.
		/// </summary>
		public static ulong GetSize(List<string> szSrcList)
		{
			ulong ulSize = 0;
			for (int i = 0; i < szSrcList.Count; i++)
			{
				ulSize += GetSize(szSrcList[i]);
			}
			return ulSize;
		}

		public class Dir
		{
			public static void CheckAndCreate(string strDir)
			{
				if (!System.IO.Directory.Exists(strDir))
					System.IO.Directory.CreateDirectory(strDir);
			}

			/// <summary>
			/// Deletes the files first, clearing ReadOnly, Hidden and System so that
			/// FileInfo.Delete does not refuse them. It then recurses into subdirectories and only
			/// after that removes target_dir non-recursively, which needs the directory to be empty
			/// by then. Exceptions from any step propagate.
			/// </summary>
			public static bool DeleteDirectory(string target_dir)
			{
				bool bResult = false;
				string[] strFiles = System.IO.Directory.GetFiles(target_dir);
				string[] strDirs = System.IO.Directory.GetDirectories(target_dir);

				foreach (string strFile in strFiles)
				{
					System.IO.FileInfo fiFile = new System.IO.FileInfo(strFile);
					fiFile.Attributes &= ~(System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Hidden | System.IO.FileAttributes.System);
					fiFile.Delete();
				}

				foreach (string strSubDir in strDirs)
				{
					DeleteDirectory(strSubDir);
				}

				System.IO.Directory.Delete(target_dir, false);
				return bResult;
			}

			/// <summary>
			/// Skips the delete when the directory is absent, so DeleteDirectory never receives a
			/// missing path from here.
			/// </summary>
			public static void CheckAndRemove(string strDir)
			{
				if (System.IO.Directory.Exists(strDir))
					DeleteDirectory(strDir);
			}

			public static void CheckAndReCreate(string strDir)
			{
				CheckAndRemove(strDir);
				System.IO.Directory.CreateDirectory(strDir);
			}

			/// <summary>
			/// Moves a directory and returns the path it ended up at, or "" when the source is
			/// missing or any step throws. OverWrite first deletes an existing destination
			/// recursively. NonOverWrite keeps the existing one and picks a free name.
			/// </summary>
			public static string CheckAndMove(string strSrcDirName, string strDescDirName, EDirectoryOP moveAction)
			{
				string strDestName = strDescDirName;

				if (!System.IO.Directory.Exists(strSrcDirName))
					return "";

				try
				{
					switch (moveAction)
					{
						case EDirectoryOP.OverWrite:
							if (System.IO.Directory.Exists(strDestName))
								System.IO.Directory.Delete(strDestName, true);
							System.IO.Directory.Move(strSrcDirName, strDestName);
							break;

						case EDirectoryOP.NonOverWrite:
							int nIndex = 1;
							// The suffix is always added to the original name, never stacked. If
							// "Backup" and "Backup_1" both exist as a file or directory, the loop
							// tries "Backup_1" and then settles on "Backup_2".
							while (System.IO.Directory.Exists(strDestName) || System.IO.File.Exists(strDestName))
							{
								strDestName = strDescDirName + "_" + nIndex.ToString();
								nIndex++;
							}
							System.IO.Directory.Move(strSrcDirName, strDestName);
							break;
					}
					return strDestName;
				}
				catch
				{
					return "";
				}
			}

			public static ulong GetSize(string szSrc)
			{
				return GetSize(new System.IO.DirectoryInfo(szSrc));
			}

			/// <summary>
			/// Recursively totals file lengths; a missing directory counts as 0.
			/// </summary>
			public static ulong GetSize(System.IO.DirectoryInfo diSrc)
			{
				ulong ulSize = 0;
				if (!diSrc.Exists)
					return ulSize;

				System.IO.FileInfo[] fiFiles = diSrc.GetFiles();
				for (int i = 0; i < fiFiles.Length; i++)
				{
					ulSize += (ulong)fiFiles[i].Length;
				}

				System.IO.DirectoryInfo[] diSubDirs = diSrc.GetDirectories();
				for (int i = 0; i < diSubDirs.Length; i++)
				{
					ulSize += GetSize(diSubDirs[i]);
				}
				return ulSize;
			}
		}

		public class File
		{
			/// <summary>
			/// Native DeleteFile from coredll.dll, the Windows CE core library. It reports failure
			/// through its return value and last error instead of throwing.
			/// </summary>
			[DllImport("coredll.dll", EntryPoint = "DeleteFile", CharSet = CharSet.Auto, SetLastError = true)]
			public static extern bool DeleteFile(string path);

			public static string NameAndExt(string strFullFilename)
			{
				return System.IO.Path.GetFileName(strFullFilename);
			}

			public static string Path(string strFullFilename)
			{
				return System.IO.Path.GetDirectoryName(strFullFilename);
			}

			public static string Name(string strFullFilename)
			{
				return System.IO.Path.GetFileNameWithoutExtension(strFullFilename);
			}

			public static string Ext(string strFullFilename)
			{
				return System.IO.Path.GetExtension(strFullFilename);
			}

			/// <summary>
			/// Path.GetExtension keeps the leading dot, so szExt must include it too, e.g. ".zip".
			/// </summary>
			public static bool ExtEqu(string szFullFilename, string szExt)
			{
				return Str.Equ(System.IO.Path.GetExtension(szFullFilename), szExt);
			}

			public static bool ExtNotEqu(string szFullFilename, string szExt)
			{
				return Str.NotEqu(System.IO.Path.GetExtension(szFullFilename), szExt);
			}

			/// <summary>
			/// Rejects names that contain any of the listed path or wildcard characters, or a
			/// space. An empty string passes.
			/// </summary>
			public static bool IsValidFilename(string ProgFilename)
			{
				string[] strInvalidChars = new string[] { "\"", "<", ">", "|", ":", "*", "?", "\\", "/", " " };

				for (int i = 0; i < strInvalidChars.Length; i++)
				{
					if (ProgFilename.IndexOf(strInvalidChars[i]) != -1)
						return false;
				}
				return true;
			}

			/// <summary>
			/// FilenameFilters is a semicolon-separated pattern list such as "*.zip;*.bin". Each
			/// pattern's extension (".zip", ".bin") is checked against ProgFilename, and "*.*"
			/// anywhere in the list accepts every name.
			/// </summary>
			public static bool IsValidExtension(string ProgFilename, string FilenameFilters)
			{
				if (FilenameFilters.IndexOf("*.*") >= 0)
					return true;

				foreach (string strFilter in FilenameFilters.Split(";".ToCharArray()))
				{
					string strExt = Ext(strFilter);
					if (ExtEqu(ProgFilename, strExt))
						return true;
				}
				return false;
			}

			/// <summary>
			/// Returns true when strSearchPattern matches at least one file in strDir. A missing
			/// directory gives false instead of an exception.
			/// </summary>
			public static bool CheckPattern(string strDir, string strSearchPattern)
			{
				if (!System.IO.Directory.Exists(strDir))
					return false;

				foreach (string strFile in System.IO.Directory.GetFiles(strDir, strSearchPattern))
				{
					if (System.IO.File.Exists(strFile))
						return true;
				}
				return false;
			}

			/// <summary>
			/// Unlike CheckPattern, this does not check that strDir exists, so a missing directory
			/// throws.
			/// </summary>
			public static void DeletePattern(string strDir, string strSearchPattern)
			{
				foreach (string strFile in System.IO.Directory.GetFiles(strDir, strSearchPattern))
				{
					System.IO.File.Delete(strFile);
				}
			}

			/// <summary>
			/// Formats the file's CRC-32 as eight uppercase hex digits, zero-padded. For a missing
			/// file, strCheckSum is set to "" and the method returns false.
			/// </summary>
			public static bool GetCRC(string strFullFileName, ref string strCheckSum)
			{
				if (!System.IO.File.Exists(strFullFileName))
				{
					strCheckSum = "";
					return false;
				}

				strCheckSum = String.Format("{0:X8}", MI.OpenInstaller.FileCrc32.GetFileCrc32(strFullFileName));
				return true;
			}

			public static bool CheckCRC(string strFullFileName)
			{
				string strCRC = "";
				return CheckCRC(strFullFileName, ref strCRC);
			}

			/// <summary>
			/// Passes only when the file's CRC text appears inside its upper-cased full path. For
			/// example, "DATA_1A2B3C4D.ZIP" whose CRC is 1A2B3C4D passes, but changing its content
			/// or dropping the CRC from its name fails. strCRC receives the computed value whatever
			/// the name check decides.
			/// </summary>
			public static bool CheckCRC(string strFullFileName, ref string strCRC)
			{
				if (!GetCRC(strFullFileName, ref strCRC))
					return false;

				if (strFullFileName.ToUpper().IndexOf(strCRC) < 0)
					return false;

				return true;
			}

			/// <summary>
			/// Returns null for a missing executable instead of throwing; otherwise returns the
			/// started Process.
			/// </summary>
			public static System.Diagnostics.Process CheckAndExecute(string strFullFileName, string strArgument)
			{
				if (!System.IO.File.Exists(strFullFileName))
					return null;

				return System.Diagnostics.Process.Start(strFullFileName, strArgument);
			}

			/// <summary>
			/// Ignores a false result from native DeleteFile, such as for a missing or locked file.
			/// Only exceptions raised during the call are shown in a message box.
			/// </summary>
			public static void CheckAndRemove(string strFullFileName)
			{
				try
				{
					DeleteFile(strFullFileName);
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show(ex.ToString());
				}
			}

			/// <summary>
			/// Creates the destination folder, then moves the file if the source exists. Every move
			/// failure is swallowed, including an existing destination, so callers must inspect the
			/// file system afterwards, as SafeCopy does.
			/// </summary>
			public static void CheckAndMove(string strSrcFullFileName, string strDescFullFileName)
			{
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

			/// <summary>
			/// Uses the same result convention as Dir.CheckAndMove. The destination folder is
			/// created even when the source is missing and "" is returned.
			/// </summary>
			public static string CheckAndMove(string strSrcFullFileName, string strDescFullFileName, EFileOP moveAction)
			{
				Disk.Dir.CheckAndCreate(System.IO.Path.GetDirectoryName(strDescFullFileName));
				string strDestName = strDescFullFileName;

				if (!System.IO.File.Exists(strSrcFullFileName))
					return "";

				try
				{
					switch (moveAction)
					{
						case EFileOP.OverWrite:
							if (System.IO.File.Exists(strDestName))
								System.IO.File.Delete(strDestName);
							System.IO.File.Move(strSrcFullFileName, strDestName);
							break;

						case EFileOP.NonOverWrite:
							string strDir = System.IO.Path.GetDirectoryName(strDestName);
							string strName = System.IO.Path.GetFileNameWithoutExtension(strDestName);
							string strExt = System.IO.Path.GetExtension(strDestName);
							int nIndex = 1;
							// Rebuilds "name_N.ext" from the original parts on each pass. If
							// "\Backup\a.zip" is taken, the loop tries "\Backup\a_1.zip", then
							// "a_2.zip". A name without an extension gets no trailing dot.
							while (System.IO.File.Exists(strDestName) || System.IO.Directory.Exists(strDestName))
							{
								strDestName = strDir + "\\" + strName + "_" + nIndex.ToString();
								if (strExt.Length != 0)
									strDestName = strDestName + strExt;
								nIndex++;
							}
							System.IO.File.Move(strSrcFullFileName, strDestName);
							break;
					}
					return strDestName;
				}
				catch
				{
					return "";
				}
			}

			/// <summary>
			/// Replaces the whole attribute set with Hidden alone, so ReadOnly, Archive and any
			/// other attributes are cleared as well.
			/// </summary>
			public static void SetHidden(string strFullFileName)
			{
				System.IO.FileInfo fiFile = new System.IO.FileInfo(strFullFileName);
				if (fiFile.Attributes != System.IO.FileAttributes.Hidden)
					fiFile.Attributes = System.IO.FileAttributes.Hidden;
			}

			/// <summary>
			/// Copies to ".bak" first so the old file is replaced only after the new copy is
			/// complete; the old one is parked as ".bak2" and then deleted. Returns false when the
			/// copy fails or the new copy cannot be moved into place.
			/// </summary>
			public static bool SafeCopy(string strSrcFile, string strDesFile)
			{
				bool bResult = true;
				try
				{
					// Overwrites any ".bak" left over from an earlier run so it cannot block the
					// copy.
					System.IO.File.Copy(strSrcFile, strDesFile + ".bak", true);
					CheckAndRemove(strDesFile + ".bak2");
					// Parks the current destination as ".bak2"; if there is no destination, the
					// move is skipped.
					CheckAndMove(strDesFile, strDesFile + ".bak2");
					CheckAndMove(strDesFile + ".bak", strDesFile);
					// File.Move refuses an existing target and CheckAndMove swallows that error. A
					// ".bak" still present therefore means the new copy never reached strDesFile,
					// so the parked original is moved back and the stray copy removed.
					if (System.IO.File.Exists(strDesFile + ".bak"))
					{
						CheckAndMove(strDesFile + ".bak2", strDesFile);
						CheckAndRemove(strDesFile + ".bak");
						return false;
					}
					CheckAndRemove(strDesFile + ".bak2");
				}
				catch
				{
					bResult = false;
				}
				return bResult;
			}

			/// <summary>
			/// Swaps szNewFile in by parking the old destination as szDstFile + "tmp" with no dot,
			/// so "a.dat" becomes "a.dattmp". It then moves the new file in and deletes the parked
			/// copy. Nothing happens if szNewFile is missing.
			/// </summary>
			public static void SafeRename(string szNewFile, string szDstFile)
			{
				if (!System.IO.File.Exists(szNewFile))
					return;

				string szTmpFile = szDstFile + "tmp";
				CheckAndRemove(szTmpFile);
				CheckAndMove(szDstFile, szTmpFile);
				CheckAndMove(szNewFile, szDstFile);
				CheckAndRemove(szTmpFile);
			}

			public static ulong GetSize(string szSrc)
			{
				System.IO.FileInfo fiFile = new System.IO.FileInfo(szSrc);
				if (!fiFile.Exists)
					return 0;

				return (ulong)fiFile.Length;
			}

			public static Version GetVersion(string szFile)
			{
				if (!System.IO.File.Exists(szFile))
					return new Version(0, 0, 0, 0);

				OpenNETCF.Diagnostics.FileVersionInfo fvInfo = OpenNETCF.Diagnostics.FileVersionInfo.GetVersionInfo(szFile);
				return new Version(fvInfo.FileMajorPart, fvInfo.FileMinorPart, fvInfo.FileBuildPart, fvInfo.FilePrivatePart);
			}

			/// <summary>
			/// Returns false when the source is missing or both paths are the same string. An
			/// existing destination is replaced through SafeCopy when bSafe is set, and a SafeCopy
			/// failure returns false; otherwise it is overwritten directly. A new destination gets
			/// its folder created first. bRemoveSrc deletes the source only after the copy has gone
			/// through.
			/// </summary>
			public static bool CopyFile(string szSrcFile, string szDstFile, bool bRemoveSrc, bool bSafe)
			{
				System.IO.FileInfo fiSrc = new System.IO.FileInfo(szSrcFile);
				System.IO.FileInfo fiDst = new System.IO.FileInfo(szDstFile);

				if (!System.IO.File.Exists(szSrcFile) || szSrcFile == szDstFile)
					return false;

				if (System.IO.File.Exists(szDstFile))
				{
					if (bSafe)
					{
						if (!SafeCopy(fiSrc.FullName, fiDst.FullName))
							return false;
					}
					else
					{
						System.IO.File.Copy(fiSrc.FullName, fiDst.FullName, true);
					}
				}
				else
				{
					Disk.Dir.CheckAndCreate(Path(szDstFile));
					System.IO.File.Copy(fiSrc.FullName, fiDst.FullName);
				}

				if (bRemoveSrc)
					CheckAndRemove(fiSrc.FullName);

				return true;
			}
		}
	}
}
