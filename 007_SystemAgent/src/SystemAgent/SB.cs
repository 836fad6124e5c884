/*
 * Backs up and restores system data as zip packages. Backup gathers file paths from DiskC (plus
 * DiskC2 and \Windows copies) and from DiskA, writes the OpenInstaller package XML, and zips the
 * result under a CRC-stamped name: either cross-wise onto the other internal disk, or as one
 * combined zip into an external folder. Restore and software install copy a chosen zip to \DiskC
 * as package_<stamp>.zip, validate it through CheckPackage, and hand it to OpenInstaller or
 * CEInit. Image install builds a small package the same way and then upgrades the image. All state
 * is static: callers set the flags through write-only properties before calling, and the last
 * call's names are kept in static fields.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.MMICommon;
using Tools = Calleno.MMICommon.Tools;
using Install_Backup = Calleno.MMICommon.Install_Backup;

namespace SystemAgent
{
	public class SB
	{
		#region system backup & restore block start
		/// <summary>
		/// The first two values choose the branch in DoBackupSysData and the next three choose the
		/// branch in DoRestoreSysData. Any other value makes those methods do nothing: backup
		/// returns, and restore returns false.
		/// </summary>
		public enum SelectItem
		{
			BACKUP_INTERNAL = 0,
			BACKUP_EXTERNAL = 1,
			RESTORE_DISKC = 2,
			RESTORE_DISKA = 3,
			RESTORE_FILE = 4,
			MAX_SELECTITEM = 5
		}

		/// <summary>
		/// These flags are write-only. m_bDiskCisEmpty changes two things: Restore runs
		/// OpenInstaller directly instead of replacing the CEInit package, and CheckPackage skips
		/// the info and version check.
		/// </summary>
		public static bool bDiskCisEmpty
		{
			set { m_bDiskCisEmpty = value; }
		}

		static bool m_bDiskCisEmpty = false;

		public static bool bCanInternalBackup
		{
			set { m_bCanInternalBackup = value; }
		}
		/// <summary>
		/// Internal backup is allowed by default. Both restore flags stay false until a caller sets
		/// them, so RestoreDiskC and RestoreDiskA refuse to run until then.
		/// </summary>
		static bool m_bCanInternalBackup = true;

		static bool m_bCanRestoreDiskA;
		public static bool bCanRestoreDiskA
		{
			set { m_bCanRestoreDiskA = value; }
		}

		static bool m_bCanRestoreDiskC;
		public static bool bCanRestoreDiskC
		{
			set { m_bCanRestoreDiskC = value; }
		}

		const string m_strPackageXML = "OpenInstallerConfigurationFile.xml";
		/// <summary>
		/// Each '?' matches one character, so this pattern matches "SB_" plus eight characters.
		/// That is the form ZipFiles gives the name "SB" when the CRC text has eight characters.
		/// ExFilePattern matches the same ending after an external prefix, for example
		/// "Line1_SB_12345678.zip".
		/// </summary>
		static string m_FilePattern = "SB_????????.zip";
		public static string FilePattern
		{
			get { return m_FilePattern; }
		}
		static string m_ExFilePattern = "*_SB_????????.zip";
		public static string ExFilePattern
		{
			get { return m_ExFilePattern; }
		}

		/// <summary>
		/// Internal backup stores each disk's package on the other disk: DiskC's content goes to
		/// \DiskA\SB\ and DiskA's to \DiskC\SB\. Restore reads from the opposite folder for the
		/// same reason.
		/// </summary>
		static string m_Dir_DiskC = @"\DiskC\SB\";
		public static string DiskCSBDir
		{
			get { return m_Dir_DiskC; }
		}
		static string m_Dir_DiskA = @"\DiskA\SB\";
		public static string DiskASBDir
		{
			get { return m_Dir_DiskA; }
		}
		#endregion system backup & restore block end

		// Backup start
		#region backup block start

		static SelectItem m_backType;
		/// <summary>
		/// These fields hold the arguments of the last backup or restore call. ZipFiles reads
		/// m_strFileComment directly, so the comment from the last backup is written into each zip
		/// that overload makes.
		/// </summary>
		static string m_strTargetDir = "";
		static string m_strSourceDir = "";

		static string m_strFileName = "";
		static string m_strFileComment = "";

		/// <summary>
		/// Both file lists are built before the switch. This has side effects even when the method
		/// then returns with a warning: files are copied into \Windows and \OPLog, and
		/// OpenInstaller.new is created.
		/// </summary>
		public static void DoBackupSysData(string strTgtDir, string strFileName, string strFileComment, SelectItem backType, ref string strMsg)
		{
			m_backType = backType;
			m_strTargetDir = strTgtDir;
			m_strFileName = strFileName;
			m_strFileComment = strFileComment;

			List<string> listDiskC_Files = new List<string>();
			List<string> listDiskA_Files = new List<string>();

			ProcessDiskCFileList(listDiskC_Files);
			ProcessDiskAFileList(listDiskA_Files);

			switch (m_backType)
			{
				case SelectItem.BACKUP_INTERNAL:
					// Can not backup to internal disk.
					if (!m_bCanInternalBackup)
					{
						strMsg = "Waring: DiskA was not found. Can't backup system data to internal disk.";
						return;
					}

					Tools.Disk.Dir.CheckAndCreate(m_Dir_DiskC);
					Tools.Disk.Dir.CheckAndCreate(m_Dir_DiskA);

					BackupToInternalDisk(listDiskC_Files, listDiskA_Files, ref strMsg);
					break;

				case SelectItem.BACKUP_EXTERNAL:
					// External backup merges the DiskA list into the DiskC list, so one zip holds
					// both disks under the DiskC_DiskA package type.
					listDiskC_Files.AddRange(listDiskA_Files);
					BackupToExternalDisk(listDiskC_Files, ref strMsg);
					break;

				default:
					return;
			}
		}

		/// <summary>
		/// The package XML is written to a relative path, added to the list and zipped. ZipFiles
		/// deletes it after a successful zip, so it must be written again for the DiskA package. If
		/// the DiskC zip fails, the DiskA package is not made.
		/// </summary>
		static void BackupToInternalDisk(List<string> DiskC_Files, List<string> DiskA_Files, ref string strMsg)
		{
			List<string> strAccessPath = new List<string>();

			// DiskC SB package.
			strAccessPath.Add(@"\DiskC");
			strAccessPath.Add(@"\Windows");
			// DiskC2 is listed as an access path only when its OpenCNC\User folder exists.
			// BackupToExternalDisk uses the same rule.
			if (System.IO.Directory.Exists(@"\DiskC2\OpenCNC\User"))
			{
				strAccessPath.Add(@"\DiskC2");
			}

			OIConfig.SavePackageXML(OIConfig.EPackageType.DiskC, strAccessPath, m_strPackageXML);

			DiskC_Files.Add(m_strPackageXML);
			string[] strDiskC_Files = DiskC_Files.ToArray();

			// Earlier SB_ zips in the target folder are deleted first, so that Get1stZipFile later
			// finds only this backup.
			Tools.Disk.File.DeletePattern(m_Dir_DiskA, m_FilePattern);
			ZipFiles(strDiskC_Files, m_Dir_DiskA, "SB", ref strMsg);
			if (strMsg.Length != 0)
				return;

			// DiskA SB package.
			strAccessPath.Clear();
			strAccessPath.Add(@"\DiskA");

			OIConfig.SavePackageXML(OIConfig.EPackageType.DiskA, strAccessPath, m_strPackageXML);

			DiskA_Files.Add(m_strPackageXML);
			string[] strDiskA_Files = DiskA_Files.ToArray();

			Tools.Disk.File.DeletePattern(m_Dir_DiskC, m_FilePattern);
			ZipFiles(strDiskA_Files, m_Dir_DiskC, "SB", ref strMsg);
		}

		static void BackupToExternalDisk(List<string> Disk_Files, ref string strMsg)
		{
			List<string> accessPath = new List<string>();

			if (m_strFileName.Length == 0)
			{
				strMsg = "Waring: The File Name is Empty.";
				return;
			}

			string strFileName = m_strFileName;
			// ZipFiles joins the folder and the name with no separator, so the trailing backslash
			// is added here.
			string strTargetDir = m_strTargetDir + "\\";

			// The name is cut at the first '.', if it has one: "Line1.zip" gives "Line1",
			// and a name with no '.' is kept whole. The "_SB" suffix is added once so the
			// result matches ExFilePattern.
			int iDot = strFileName.IndexOf(".");
			if (iDot >= 0)
				strFileName = strFileName.Substring(0, iDot);
			if (strFileName.LastIndexOf("_SB") < 0)
			{
				strFileName += "_SB";
			}

			accessPath.Add(@"\DiskC");
			accessPath.Add(@"\Windows");
			accessPath.Add(@"\DiskA");
			if (System.IO.Directory.Exists(@"\DiskC2\OpenCNC\User"))
			{
				accessPath.Add(@"\DiskC2");
			}
			OIConfig.SavePackageXML(OIConfig.EPackageType.DiskC_DiskA, accessPath, m_strPackageXML);

			Disk_Files.Add(m_strPackageXML);
			string[] strDiskC_Files = Disk_Files.ToArray();

			ZipFiles(strDiskC_Files, strTargetDir, strFileName, ref strMsg);
		}

		/// <summary>
		/// Only paths are collected here. Files from \DiskC\Shared\Windows and the OPLog files are
		/// first copied to staging places, and the copies are listed instead of the sources.
		/// </summary>
		static void ProcessDiskCFileList(List<string> DiskC_Files)
		{
			ProcessWindowsFileList(DiskC_Files);
			ProcessSharedFileList(DiskC_Files);
			ProcessOpenCNCFileList(DiskC_Files);

			Tools.Disk.FetchFileList(DiskC_Files, @"\DiskC\OCRes");
			Tools.Disk.FetchFileList(DiskC_Files, @"\DiskC\StdMMIRes");
			Tools.Disk.FetchFileList(DiskC_Files, @"\DiskC\PrdMMIRes");

			CheckAndAddtoList(@"\DiskC\CEINIT.XML", DiskC_Files);
			CheckAndAddtoList(@"\DiskC\OCUp.exe", DiskC_Files);
			CheckAndAddtoList(@"\DiskC\OCDown.exe", DiskC_Files);
			CheckAndAddtoList(@"\DiskC\welock.exe", DiskC_Files);
			CheckAndAddtoList(@"\DiskC2\OpenCNC\User\Registry.Dat", DiskC_Files);

			// OPLog.
			ProcessOPLogFileList(DiskC_Files, @"\DiskC");
			ProcessOPLogFileList(DiskC_Files, @"\DiskC2");
		}

		/// <summary>
		/// Each file is copied to the same relative path with "\DiskC\Shared" removed. For example,
		/// "\DiskC\Shared\Windows\a.dll" is copied to "\Windows\a.dll", and that target path is the
		/// one added to the list.
		/// </summary>
		static void ProcessWindowsFileList(List<string> DiskC_Files)
		{
			List<string> WindowsList = new List<string>();
			const string wndSharedFolder = @"\DiskC\Shared\Windows";

			Tools.Disk.FetchFileList(WindowsList, wndSharedFolder);

			if (!System.IO.Directory.Exists(@"\Windows"))
			{
				System.IO.Directory.CreateDirectory(@"\Windows");
			}

			for (int i = 0; i < WindowsList.Count; i++)
			{
				string srcFile = WindowsList[i];
				string tgtFile = srcFile.Replace(@"\DiskC\Shared", "");

				if (System.IO.File.Exists(WindowsList[i]))
				{
					Tools.Disk.File.SafeCopy(WindowsList[i], tgtFile);
					DiskC_Files.Add(tgtFile);
				}
			}
		}

		/// <summary>
		/// The two OpenInstaller files are matched without regard to case and dropped from the
		/// shared list. A fresh copy of the .exe is then added under the .new name, so the zip
		/// holds the installer only as OpenInstaller.new.
		/// </summary>
		static void ProcessSharedFileList(List<string> DiskC_Files)
		{
			List<string> sharedFiles = new List<string>();
			List<string> excludeFiles = new List<string>();

			const string DIR_SHARED = @"\DiskC\Shared";
			const string DIR_SHARED_Dotnet = @"\DiskC\Shared\Dotnet";
			string excludeFile1 = (DIR_SHARED_Dotnet + @"\OpenInstaller.exe").ToLower();
			string excludeFile2 = (DIR_SHARED_Dotnet + @"\OpenInstaller.new").ToLower();

			Tools.Disk.FetchFileList(sharedFiles, DIR_SHARED);

			for (int i = 0; i < sharedFiles.Count; i++)
			{
				string srcFile = (string)sharedFiles[i];
				string checkFile = srcFile.ToLower();
				if (checkFile == excludeFile1 || checkFile == excludeFile2)
				{
					excludeFiles.Add(srcFile);
				}
			}

			// The removals happen in a second pass so that the index loop above does not skip any
			// entries.
			for (int i = 0; i < excludeFiles.Count; i++)
			{
				string srcFile = (string)excludeFiles[i];
				sharedFiles.Remove(srcFile);
			}

			for (int i = 0; i < sharedFiles.Count; i++)
			{
				DiskC_Files.Add(sharedFiles[i]);
			}

			// Copy OpenInstaller.exe only.
			if (System.IO.File.Exists(@"\DiskC\Shared\Dotnet\OpenInstaller.exe"))
			{
				System.IO.File.Copy(@"\DiskC\Shared\Dotnet\OpenInstaller.exe", @"\DiskC\Shared\Dotnet\OpenInstaller.new", true);
				DiskC_Files.Add(@"\DiskC\Shared\Dotnet\OpenInstaller.new");
			}
		}

		static void ProcessOpenCNCFileList(List<string> DiskC_Files)
		{
			List<string> OpenCNCFiles = new List<string>();
			List<string> excludeFiles = new List<string>();

			const string DIR_OPENCNC_USER = @"\DiskC\OpenCNC\User";
			string excludeFile_pattern = (DIR_OPENCNC_USER + "\\OPLog.").ToLower();

			Tools.Disk.FetchFileList(OpenCNCFiles, @"\DiskC\OpenCNC");

			for (int i = 0; i < OpenCNCFiles.Count; i++)
			{
				string srcFile = (string)OpenCNCFiles[i];
				string checkFile = srcFile.ToLower();

				for (int j = 2; j >= 0; j--)
				{
					if (checkFile == (excludeFile_pattern + j.ToString()))
					{
						excludeFiles.Add(srcFile);
					}
				}
			}

			for (int i = 0; i < excludeFiles.Count; i++)
			{
				string srcFile = (string)excludeFiles[i];
				OpenCNCFiles.Remove(srcFile);
			}

			for (int i = 0; i < OpenCNCFiles.Count; i++)
			{
				DiskC_Files.Add(OpenCNCFiles[i]);
			}
		}

		/// <summary>
		/// Up to three logs are copied into \OPLog. Each target name starts with the source disk
		/// path and "_", so copies from DiskC, DiskC2 and DiskA do not overwrite each other.
		/// </summary>
		static void ProcessOPLogFileList(List<string> DiskC_Files, string srcDisk)
		{
			string srcOPLogFile = srcDisk + @"\OpenCNC\User\OPLog.";

			if (!System.IO.Directory.Exists(@"\OPLog"))
			{
				System.IO.Directory.CreateDirectory(@"\OPLog");
			}

			// Copy OPLog.0 ~ OPLog.2 only.
			for (int j = 2; j >= 0; j--)
			{
				string srcFile = srcOPLogFile + j.ToString();
				if (System.IO.File.Exists(srcFile))
				{
					string tgtFile = @"\OPLog" + srcDisk + "_" + Tools.Disk.File.NameAndExt(srcFile);
					Tools.Disk.File.SafeCopy(srcFile, tgtFile);
					DiskC_Files.Add(tgtFile);
				}
			}
		}

		static void ProcessDiskAFileList(List<string> DiskA_Files)
		{
			CheckAndAddtoList(@"\DiskA\OpenCNC\User\Registry.Dat", DiskA_Files);

			// OPLog.
			ProcessOPLogFileList(DiskA_Files, @"\DiskA");
		}

		static void CheckAndAddtoList(string strFile, List<string> Files)
		{
			if (System.IO.File.Exists(strFile))
				Files.Add(strFile);
		}

		/// <summary>
		/// The zip is first written under its plain name. Its CRC is then computed and the file is
		/// moved to a stamped name. For folder "\DiskA\SB\" and name "SB", the result is
		/// "\DiskA\SB\SB_&lt;crc&gt;.zip". A name that contains "_CRC" has its "CRC" text replaced
		/// instead, so "X_CRC" becomes "X_&lt;crc&gt;".
		/// </summary>
		static void ZipFiles(string[] strFiles, string strTargetDir, string strFileName, ref string strMsg)
		{
			string[] strTmpFlies = strFiles;
			string strCRC = "";
			string strTmpDir = strTargetDir + strFileName + ".zip";

			// @"\Windows\Shared\XXX" Remove first '\'
			for (int i = 0; i < strFiles.Length; i++)
			{
				if (strTmpFlies[i].IndexOf(@"\") == 0)
					strTmpFlies[i] = strTmpFlies[i].Substring(1);
			}

			Calleno.MMICommon.ZipBox wndZipBox = new Calleno.MMICommon.ZipBox();
			wndZipBox.Location = new System.Drawing.Point(234, 323);
			wndZipBox.ControlBox = false;
			wndZipBox.PutTitle("Backup System Data");
			wndZipBox.PutContext("Zip " + strFileName + ".zip ...");
			strMsg = wndZipBox.Compress(strTmpFlies, strFiles, strTmpDir, 5, m_strFileComment);

			// Error Handle
			if (strMsg.Length != 0)
				return;

			if (!Tools.Disk.File.GetCRC(strTmpDir, ref strCRC))
			{
				strMsg = "Call CRC Fail";
				return;
			}

			string tgtZipFile;
			if (strFileName.IndexOf("_CRC") > -1)
				tgtZipFile = strTargetDir + strFileName.Replace("CRC", strCRC) + ".zip";
			else
				tgtZipFile = strTargetDir + strFileName + "_" + strCRC + ".zip";

			// Remove the package.xml only it is exist.
			Tools.Disk.File.CheckAndRemove(m_strPackageXML);
			Tools.Disk.File.CheckAndRemove(tgtZipFile);
			Tools.Disk.File.CheckAndMove(strTmpDir, tgtZipFile);
		}
		#endregion backup block end

		// Restore start
		#region restore block start
		public static bool DoRestoreSysData(string strScrDir, string strFileName, SelectItem restoreOpType, ref string strMsg)
		{
			bool bRes = false;
			switch (restoreOpType)
			{
				case SelectItem.RESTORE_DISKC:
					bRes = RestoreDiskC(ref strMsg);
					break;
				case SelectItem.RESTORE_DISKA:
					bRes = RestoreDiskA(ref strMsg);
					break;
				case SelectItem.RESTORE_FILE:
					m_strSourceDir = strScrDir;
					m_strFileName = strFileName;
					bRes = RestoreFromFile(m_strSourceDir, m_strFileName, ref strMsg);
					break;
			}

			return bRes;
		}

		/// <summary>
		/// Reads DiskC's package from \DiskA\SB\. Unlike RestoreDiskA, it checks the package in
		/// detail and unzips OpenInstaller.
		/// </summary>
		static bool RestoreDiskC(ref string strMsg)
		{
			string restoreZip = "";

			if (!m_bCanRestoreDiskC)
			{
				strMsg = "Warning: Can't restore diskC.";
				return false;
			}

			restoreZip = Get1stZipFile(m_Dir_DiskA, m_FilePattern);

			if (restoreZip.Length == 0)
			{
				strMsg = "Warning: There is no supported file.";
				return false;
			}

			string tmpFile = CopyAndRenameZip(restoreZip, ref strMsg);
			if (strMsg.Length != 0)
			{
				return false;
			}

			CheckZipInfo(tmpFile, true, true, ref strMsg);
			if (strMsg.Length != 0)
			{
				return false;
			}

			return Restore(tmpFile, ref strMsg);
		}

		static bool RestoreDiskA(ref string strMsg)
		{
			string restoreZip = "";

			if (!m_bCanRestoreDiskA)
			{
				strMsg = "Warning: Can't Restore DiskA";
				return false;
			}

			restoreZip = Get1stZipFile(m_Dir_DiskC, m_FilePattern);

			if (restoreZip.Length == 0)
			{
				strMsg = "Warning: There is no supported file.";
				return false;
			}

			string tmpFile = CopyAndRenameZip(restoreZip, ref strMsg);
			if (strMsg.Length != 0)
			{
				return false;
			}

			CheckZipInfo(tmpFile, false, false, ref strMsg);
			if (strMsg.Length != 0)
			{
				return false;
			}

			return Restore(tmpFile, ref strMsg);
		}

		/// <summary>
		/// A file whose name contains "Fonts_SB_" goes through RestoreFont, which always uses the
		/// CEInit path.
		/// </summary>
		static bool RestoreFromFile(string strSourceDir, string strFile, ref string strMsg)
		{
			string restoreZip = strSourceDir + "\\" + strFile;

			string tmpFile = CopyAndRenameZip(restoreZip, ref strMsg);
			if (strMsg.Length != 0)
			{
				return false;
			}

			CheckZipInfo(tmpFile, true, true, ref strMsg);
			if (strMsg.Length != 0)
			{
				return false;
			}

			if (strFile.IndexOf("Fonts_SB_") >= 0)
				return RestoreFont(tmpFile, ref strMsg);
			else
				return Restore(tmpFile, ref strMsg);
		}

		/// <summary>
		/// Returns the first match in the order GetFiles gives, or "" when nothing matches.
		/// Directory.GetFiles throws if the folder does not exist.
		/// </summary>
		static string Get1stZipFile(string strDir, string strSearchPattern)
		{
			// Get 1st zip file.
			string[] files = System.IO.Directory.GetFiles(strDir, strSearchPattern);
			if (files.Length > 0)
			{
				string restoreZip = files[0];
				return restoreZip;
			}

			return "";
		}

		/// <summary>
		/// The copy is renamed to package_ plus the eight characters before ".zip" and the
		/// extension. For "Line1_SB_12345678.zip", ".zip" is at index 17, so the slice starts at 9
		/// and "\DiskC\package_12345678.zip" is returned. A name without eight characters before
		/// ".zip" makes Substring throw. On a failed check, "" is returned and strMsg is set.
		/// </summary>
		static string CopyAndRenameZip(string strSourceFile, ref string strMsg)
		{
			frmMsg frmMsgSA = new frmMsg();

			if (!System.IO.File.Exists(strSourceFile))
			{
				strMsg = "Warning: File was not found.";
				return "";
			}

			if (!Tools.Disk.CheckSpace(@"\DiskC", strSourceFile))
			{
				strMsg = "Warning: The space of DiskC is not enough.";
				return "";
			}

			string srcFile = Tools.Disk.File.NameAndExt(strSourceFile);
			string tmpFile = @"\DiskC\" + srcFile;

			frmMsgSA.ShowHint("Copy install package to diskC...");

			System.IO.File.Copy(strSourceFile, tmpFile, true);

			// xxx.zip => package_zipCRC.zip
			string StampCRC = srcFile.Substring(srcFile.IndexOf(".zip") - 8, 12);
			StampCRC = @"\DiskC\" + @"package_" + StampCRC;

			Tools.Disk.File.CheckAndMove(tmpFile, StampCRC);

			frmMsgSA.HideHint();
			return StampCRC;
		}

		/// <summary>
		/// strMsg is set from CheckPackage. On failure the temporary package is deleted, so a
		/// rejected zip does not stay on DiskC.
		/// </summary>
		private static void CheckZipInfo(string strRestoreZip, bool bCheckDetail, bool bNeedUnzipOI, ref string strMsg)
		{
			frmMsg frmMsgSA = new frmMsg();

			frmMsgSA.ShowHint("Read and check install package...");
			Install_Backup.Package pkgRestore = new Calleno.MMICommon.Install_Backup.Package(strRestoreZip);
			strMsg = CheckPackage(pkgRestore, bCheckDetail, bNeedUnzipOI);

			if (strMsg.Length != 0)
			{
				// Remove TMP File.
				Tools.Disk.File.CheckAndRemove(strRestoreZip);
			}

			frmMsgSA.HideHint();
		}

		/// <summary>
		/// Checks run in order: the file exists, the OS version is at least 6, and OpenInstaller is
		/// present. When DiskC is empty, OpenInstaller is started with the quoted zip path and
		/// cncmonce path, and true is returned whatever CheckAndExecute returns. Otherwise the
		/// package is registered through CEInit.ReplaceInstallPackage.
		/// </summary>
		static bool Restore(string strRestoreZip, ref string strMsg)
		{
			if (!System.IO.File.Exists(strRestoreZip))
			{
				strMsg = "Warning: " + strRestoreZip + " was not found.";
				return false;
			}

			if (Tools.WinOS.Ver < 6)
			{
				strMsg = "Warning: Windows OS Version is illegal.";
				return false;
			}

			if (!CheckAndRestoreOpenInstaller())
			{
				strMsg = "Warning: OpenInstaller.exe was not found.";
				return false;
			}

			if (m_bDiskCisEmpty)
			{
				string cncmonce_exe = @"\DiskC\Shared\Dotnet\cncmonce.exe";
				Calleno.MMICommon.Tools.Disk.File.CheckAndExecute(@"\DiskC\Shared\Dotnet\OpenInstaller.exe",
					"\"" + strRestoreZip + "\" \"" + cncmonce_exe + "\"");
			}
			else
			{
				if (!Tools.CEInit.ReplaceInstallPackage(strRestoreZip))
				{
					strMsg = "Warning: Replace CEInit.xml fail.";
					return false;
				}
			}
			return true;
		}

		static bool RestoreFont(string strFontZip, ref string strMsg)
		{
			if (!System.IO.File.Exists(strFontZip))
			{
				strMsg = "Warning: " + strFontZip + " was not found.";
				return false;
			}

			if (Tools.WinOS.Ver < 6)
			{
				strMsg = "Warning: Windows OS Version is illegal.";
				return false;
			}

			if (!CheckAndRestoreOpenInstaller())
			{
				strMsg = "Warning: OpenInstaller.exe was not found.";
				return false;
			}

			if (!Tools.CEInit.ReplaceInstallPackage(strFontZip))
			{
				strMsg = "Warning: Replace CEInit.xml fail.";
				return false;
			}
			return true;
		}

		/// <summary>
		/// When the installer is missing from DiskC, it is copied from \USBDisk, creating the
		/// folder if needed. The method returns false only when neither copy exists.
		/// CheckOpenInstallerExist does the same.
		/// </summary>
		static bool CheckAndRestoreOpenInstaller()
		{
			string diskC_Installer = @"\DiskC\Shared\Dotnet\OpenInstaller.exe";
			string usbDisk_Installer = @"\USBDisk\OpenInstaller.exe";

			if (!System.IO.File.Exists(diskC_Installer))
			{
				if (!System.IO.File.Exists(usbDisk_Installer))
				{
					return false;
				}
				else
				{
					Tools.Disk.Dir.CheckAndCreate(@"\DiskC\Shared\Dotnet\");
					System.IO.File.Copy(usbDisk_Installer, diskC_Installer, true);
				}
			}
			return true;
		}
		#endregion restore end
		// Restore end

		public static string CheckPackage(Calleno.MMICommon.Install_Backup.Package SelectPkg, bool bDetail, bool bUnzipOpenInstall)
		{
			if (SelectPkg == null || !SelectPkg.isCRCReady)
				return "Warning: Package file fail.";

			if (bDetail && (m_bDiskCisEmpty == false))
			{
				//Decompress Info and Version Check
				Calleno.MMICommon.Install_Backup.Package.Err err
					= SelectPkg.ReadAndCheckInfo();

				switch (err)
				{
					case Install_Backup.Package.Err.IncorrectCPU:
						return "Warning: " + "CPU of the package file is not correct.";

					case Install_Backup.Package.Err.IncorrectProduct:
						return "Warning: Product of " + SelectPkg.Version + " is not correct.";

					case Install_Backup.Package.Err.IncorrectWindowsVER:
						return "Warning: WindowsVER of " + SelectPkg.Version + " is not correct.";

					case Install_Backup.Package.Err.IncorrectMachineModel:
						return "Warning: " + "Machine Model of the package is not correct.";
				}
			}

			//Check Extent Checker
			int iError = 0;
			string strFilePath = "";
			Install_Backup.Checker.Err extErr = SelectPkg.RunExtChecker(ref iError, ref strFilePath);
			switch (extErr)
			{
				case Install_Backup.Checker.Err.Unknow:
					return iError + ":" + strFilePath;

				case Install_Backup.Checker.Err.UnzipFail:
					return "Warning: " + "UnZip file fail" + strFilePath;
			}

			if (bUnzipOpenInstall)
			{
				if (SelectPkg.UnzipOpenInstaller() == false)
				{
					return "Warning: " + "UnZip OpenInstaller fail";
				}
			}
			return "";
		}
		
		#region install software block start
		/// <summary>
		/// Works like RestoreFromFile with a full check, but unzips OpenInstaller only after the
		/// check passes and ignores its result before calling Restore.
		/// </summary>
		public static bool InstallSoftware(string strSrcDir, string strFileName, ref string strMsg)
		{
			frmMsg frmMsgSA = new frmMsg();

			string restoreZip = strSrcDir + "\\" + strFileName;

			string tmpFile = CopyAndRenameZip(restoreZip, ref strMsg);
			if (strMsg.Length != 0)
			{
				return false;
			}

			frmMsgSA.ShowHint("Read and check install package...");
			Install_Backup.Package pkgRestore = new Calleno.MMICommon.Install_Backup.Package(tmpFile);
			strMsg = CheckPackage(pkgRestore, true, false);

			if (strMsg.Length != 0)
			{
				// Remove TMP File.
				Tools.Disk.File.CheckAndRemove(tmpFile);
			}

			frmMsgSA.HideHint();

			if (strMsg.Length != 0)
			{
				return false;
			}

			pkgRestore.UnzipOpenInstaller();

			return Restore(tmpFile, ref strMsg);
		}
		#endregion install software block end

		#region install image block start 
		/// <summary>
		/// Steps run in order: OpenInstaller present, image supported, CNC package built, OS
		/// version, CEInit replacement, then the image upgrade. The package is removed only when
		/// the upgrade fails. Success leaves \DiskC\Reboot.img on disk.
		/// </summary>
		public static bool InstallImage(string strSrcDir, string strFileName, ref string strMsg)
		{
			string imgFile = strSrcDir + "\\" + strFileName;
			string packageFile = "";

			if (!CheckOpenInstallerExist())
			{
				strMsg = "Warning: OpenInstaller was not found.";
				return false;
			}

			if (!Tools.NK.IsSupportImage(imgFile))
			{
				strMsg = "Warning: Not support file.";
				return false;
			}

			packageFile = PackCncPackage(ref strMsg);
			if (strMsg.Length != 0)
			{
				return false;
			}

			if (Tools.WinOS.Ver < 6)
			{
				strMsg = "Warning: Windows OS Version is illegal.";
				return false;
			}

			if (!Tools.CEInit.ReplaceInstallPackage(packageFile))
			{
				strMsg = "Warning: Replace CEInit.xml fail.";
				return false;
			}

			string strErrCode = "";
			if (!Tools.NK.UpgradeImage(imgFile, ref strErrCode))
			{
				strMsg = "Warning: Install Image fail." + "\nError code = " + strErrCode;

				// Remove TMP File.
				Tools.Disk.File.CheckAndRemove(packageFile);
				return false;
			}

			System.IO.File.Create(@"\DiskC\Reboot.img");
			return true;
		}

		/// <summary>
		/// Unlike the backup path, the XML goes to an absolute \DiskC path. The shared Windows
		/// files are entered in the zip as "Windows\&lt;name&gt;", next to the XML at the root.
		/// </summary>
		private static string PackCncPackage(ref string strMsg)
		{
			string strZipFile;
			string strDiskC_xml = @"\DiskC\" + m_strPackageXML;

			List<string> lstSrc = new List<string>();
			List<string> lstTarget = new List<string>();

			List<string> lstFile = new List<string>();
			Tools.Disk.FetchFileList(lstFile, @"\DiskC\Shared\Windows");
			for (int i = 0; i < lstFile.Count; i++)
			{
				string strFile = lstFile[i];

				lstSrc.Add(strFile);
				lstTarget.Add(@"Windows\" + Tools.Disk.File.NameAndExt(strFile));
			}

		 	List<string> lstAccessPath = new List<string>();
			lstAccessPath.Add(@"\Windows");

		 	OIConfig.SavePackageXML(OIConfig.EPackageType.CNC, lstAccessPath, strDiskC_xml);

			lstSrc.Add(strDiskC_xml);
			lstTarget.Add(m_strPackageXML);

		 	strZipFile = ZipFiles(lstSrc, lstTarget, ref strMsg);
			if (strMsg.Length != 0)
			{
				return "";
			}
			return strZipFile;
		}
		
		/// <summary>
		/// The zip is written to "\DiskC\package_.zip" and then moved to
		/// "\DiskC\package_&lt;crc&gt;.zip" with the CRC lower-cased. This is the same name form
		/// CopyAndRenameZip produces. Any older file with that name is deleted first.
		/// </summary>
		private static string ZipFiles(List<string> PackingFiles, List<string> DisplayFiles, ref string strMsg)
		{
			string strCRC = "";
			string strTmpDir = @"\DiskC" + @"\package_" + ".zip";
			string strZipFile;

			string[] strFiles = PackingFiles.ToArray();
			string[] strTmpFlies = DisplayFiles.ToArray();

			Calleno.MMICommon.ZipBox wndZipBox = new Calleno.MMICommon.ZipBox();
			wndZipBox.Location = new System.Drawing.Point(234, 323);
			wndZipBox.ControlBox = false;
			wndZipBox.PutTitle("映像檔設定(Image Setting)");
			wndZipBox.PutContext("正在設定映像檔相關資訊...\n(Setting image's related informations...)");
			strMsg = wndZipBox.Compress(strFiles, strTmpFlies, strTmpDir, 5, "");

			// Error Handle
			if (strMsg.Length != 0)
				return "";

			if (!Tools.Disk.File.GetCRC(strTmpDir, ref strCRC))
			{
				strMsg = "Call CRC Fail";
				return "";
			}

			strZipFile = @"\DiskC\package_" + strCRC.ToLower() + ".zip";
			Tools.Disk.File.CheckAndRemove(strZipFile);
			Tools.Disk.File.CheckAndMove(strTmpDir, strZipFile);

			return strZipFile;
		}
		#endregion install image block end

		public static bool CheckOpenInstallerExist()
		{
			string diskC_Installer = @"\DiskC\Shared\Dotnet\OpenInstaller.exe";
			string usbDisk_Installer = @"\USBDisk\OpenInstaller.exe";

			if (!System.IO.File.Exists(diskC_Installer))
			{
				if (!System.IO.File.Exists(usbDisk_Installer))
				{
					return false;
				}
				else
				{
					Tools.Disk.Dir.CheckAndCreate(@"\DiskC\Shared\Dotnet\");
					System.IO.File.Copy(usbDisk_Installer, diskC_Installer, true);
				}
			}
			return true;
		}

		/// <summary>
		/// The folder is handed to CheckAndReCreate only when it exists. strMsg is left unchanged
		/// on that path.
		/// </summary>
		public static void OCResRemove(ref string strMsg)
		{
			string OCRresFolder = @"\DiskC\OCRes";

			if (!System.IO.Directory.Exists(OCRresFolder))
			{
				strMsg = "Warning: OCRes folder was not found.";
				return;
			}

			Tools.Disk.Dir.CheckAndReCreate(OCRresFolder);
		}
	}
}
