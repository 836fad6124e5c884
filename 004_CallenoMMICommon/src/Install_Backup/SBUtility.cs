/*
 * Builds the lists of files that go into a backup of DiskC and DiskA. As a side effect it copies
 * some files into staging places (\Windows, \OPLog, OpenInstaller.new) so that the copies are what
 * get listed. The caller supplies a list that is only ever appended to, so it may hold duplicates.
 * The properties report whether the DiskA folder exists and whether SB archives are waiting in
 * either backup folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.Install_Backup
{
  public class SBUtility
  {
    static public string Dir_DiskC
    {
      get { return m_Dir_DiskC; }
    }

    static public string Dir_DiskA
    {
      get { return m_Dir_DiskA; }
    }

    static public string FileFilter
    {
      get { return m_FileFilter; }
    }

    static public string ExFileFilter
    {
      get { return m_ExFileFilter; }
    }

    static public string PackageXML
    {
      get { return m_PackageXML; }
    }
    static public bool bCanInternalBackup
    {
      get
      {
        return Directory.Exists(@"\DiskA");
      }
    }

    /// <summary>
    /// True when the DiskA backup folder holds at least one file matching FileFilter.
    /// </summary>
    static public bool bCanRestoreDiskC
    {
      get
      {
        return ExistRestoreFile(SBUtility.Dir_DiskA);
      }
    }

    /// <summary>
    /// True when the DiskC backup folder holds at least one file matching FileFilter.
    /// </summary>
    static public bool bCanRestoreDiskA
    {
      get
      {
        return ExistRestoreFile(SBUtility.Dir_DiskC);
      }
    }

    /// <summary>
    /// Order matters: the shared list adds OpenInstaller.new after its exclusions. The OpenCNC list
    /// drops OPLog.0 to OPLog.2, which ProcessOPLogFileList then adds back as renamed copies.
    /// </summary>
    static public void ProcessDiskCFileList(List<String> DiskC_Files)
    {
      ProcessWindowsFileList(DiskC_Files);
      ProcessSharedFileList(DiskC_Files);
      ProcessOpenCNCFileList(DiskC_Files);

      // Update resource
      Disk.GetAllSubFiles(DiskC_Files, @"\DiskC\OCRes");
      Disk.GetAllSubFiles(DiskC_Files, @"\DiskC\StdMMIRes");
      Disk.GetAllSubFiles(DiskC_Files, @"\DiskC\PrdMMIRes");

      // Update init xml if exist
      CheckAndAddtoList(@"\DiskC\CEINIT.XML", DiskC_Files);

      // Update scan and reburn tool
      CheckAndAddtoList(@"\DiskC\OCUp.exe", DiskC_Files);
      CheckAndAddtoList(@"\DiskC\OCDown.exe", DiskC_Files);
      CheckAndAddtoList(@"\DiskC\welock.exe", DiskC_Files);

      // Update log file
      CheckAndAddtoList(@"\DiskC2\OpenCNC\User\Registry.Dat", DiskC_Files);
      ProcessOPLogFileList(DiskC_Files, @"\DiskC");
      ProcessOPLogFileList(DiskC_Files, @"\DiskC2");
    }

    static public void ProcessWindowsFileList(List<String> DiskC_Files)
    {
      List<String> WinFilesInNewHome = new List<string>();
      Disk.GetAllSubFiles(WinFilesInNewHome, @"\DiskC\Shared\Windows");

      if (!Directory.Exists(@"\Windows"))
      {
        Directory.CreateDirectory(@"\Windows");
      }

      // Update Windows Dir
      for (int i = 0; i < WinFilesInNewHome.Count; i++)
      {
        string FileInNewHome = WinFilesInNewHome[i];
        // Example: "\DiskC\Shared\Windows\a.dll" becomes "\Windows\a.dll". Replace is
        // case-sensitive and removes every occurrence.
        string FileInOrigin = FileInNewHome.Replace(@"\DiskC\Shared", "");

        // Only paths that exist as files are copied and listed.
        if (File.Exists(WinFilesInNewHome[i]))
        {
          Disk.File.SafeCopy(WinFilesInNewHome[i], FileInOrigin);
          DiskC_Files.Add(FileInOrigin);
        }
      }
    }

    static public void ProcessSharedFileList(List<String> DiskC_Files)
    {
      List<string> SharedFiles = new List<String>();
      List<string> ExcludeFiles = new List<String>();

      string strIgnoreDotNetUpFile = @"\DiskC\Shared\Dotnet\OpenInstaller.exe".ToLower();
      // Lowercasing makes the two skip checks case-insensitive; the Replace turns
      // "...openinstaller.exe" into "...openinstaller.new".
      string strIgnoreDotNetSwitchAFile = strIgnoreDotNetUpFile.Replace("exe", "new").ToLower(); ;

      Disk.GetAllSubFiles(SharedFiles, @"\DiskC\Shared");

      for (int i = 0; i < SharedFiles.Count; i++)
      {
        string strFile = SharedFiles[i];
        string strFileIngore = strFile.ToLower();

        if (strFileIngore == strIgnoreDotNetUpFile
          || strFileIngore == strIgnoreDotNetSwitchAFile
        )
        {
          ExcludeFiles.Add(strFile);
        }
      }

      // Removal runs as a second pass so the list is not changed while the first loop walks it;
      // List.Remove drops only the first exact match.
      for(int i=0; i<ExcludeFiles.Count;i++)
      {
        string strFile=  ExcludeFiles[i];
        SharedFiles.Remove(strFile);
      }

      for(int i=0;i<SharedFiles.Count;i++)
      {
          DiskC_Files.Add(SharedFiles[i]);
      }

      // Update system files that needs to be update via file copy
      if (File.Exists(@"\DiskC\Shared\Dotnet\OpenInstaller.exe"))
      {
        File.Copy(@"\DiskC\Shared\Dotnet\OpenInstaller.exe",
                  @"\DiskC\Shared\Dotnet\OpenInstaller.new", true);
        DiskC_Files.Add(@"\DiskC\Shared\Dotnet\OpenInstaller.new");
      }
    }

    static public void ProcessOpenCNCFileList(List<String> DiskC_Files)
    {
      List<string> OpenCNCFiles = new List<string>();
      List<string> ExcludeFiles = new List<string>();
      string strOPLogStr = @"\DiskC\OpenCNC\User\OPLog.".ToLower();

      Disk.GetAllSubFiles(OpenCNCFiles, @"\DiskC\OpenCNC");

      for (int i = 0; i < OpenCNCFiles.Count; i++)
      {
        string strFile = OpenCNCFiles[i];
        string strFileIngore = strFile.ToLower();

        // Counting j from 2 down to 0 matches OPLog.2, OPLog.1 and OPLog.0 (compared in
        // lowercase).
        for (int j = 2; j >= 0; j--)
        {
          if (strFileIngore == (strOPLogStr + j.ToString() ) )
          {
            ExcludeFiles.Add(strFile);
          }
        }
      }

      for (int i = 0; i < ExcludeFiles.Count; i++)
      {
        string strFile = ExcludeFiles[i];
        OpenCNCFiles.Remove(strFile);
      }

      for (int i = 0; i < OpenCNCFiles.Count; i++)
      {
        DiskC_Files.Add(OpenCNCFiles[i]);
      }
    }

    static public void ProcessOPLogFileList(List<String> DiskC_Files, string srcDisk)
    {
      List<string> OpenCNCFiles = new List<string>();
      string strOPLogStr = srcDisk+@"\OpenCNC\User\OPLog.";

      if (!Directory.Exists(@"\OPLog"))
      {
        Directory.CreateDirectory(@"\OPLog");
      }

      for (int j = 2; j >= 0; j--)
        {
          string strFile = strOPLogStr + j.ToString();
          if (File.Exists(strFile))
          {
            // Example: srcDisk "\DiskC" and "...\OPLog.1" give "\OPLog\DiskC_OPLog.1", so logs
            // from different disks cannot clash.
            string strNewOPLog = @"\OPLog" + srcDisk + "_" + Disk.File.NameAndExt(strFile);
            Disk.File.SafeCopy(strFile, strNewOPLog);
            DiskC_Files.Add(strNewOPLog);
          }
        }

    }

    /// <summary>
    /// DiskA contributes only its registry file and its OPLog copies.
    /// </summary>
    static public void ProcessDiskAFileList(List<String> DiskA_Files)
    {
      CheckAndAddtoList(@"\DiskA\OpenCNC\User\Registry.Dat", DiskA_Files);
      ProcessOPLogFileList(DiskA_Files, @"\DiskA");
    }

    static public void CheckAndAddtoList(String strFile, List<String> Files)
    {
      if (File.Exists(strFile))
      {
        Files.Add(strFile);
      }
    }

    static private bool ExistRestoreFile(String strDir)
    {
      if (!Directory.Exists(strDir))
      {
        return false;
      }

      // The pattern is matched only against files directly in the folder, not in its subfolders.
      String[] strFileNames =
            Directory.GetFiles(strDir, SBUtility.FileFilter);
      if (strFileNames.Length > 0)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Both folder paths end in a backslash, so a file name can be appended directly.
    /// </summary>
    private static string m_Dir_DiskC = @"\DiskC\SB\";
    private static string m_Dir_DiskA = @"\DiskA\SB\";
    private static string m_FileFilter = @"SB_????????.zip";
    /// <summary>
    /// Same archive pattern with any prefix followed by an underscore.
    /// </summary>
    private static string m_ExFileFilter = @"*_SB_????????.zip";

    private static string m_PackageXML = @"OpenInstallerConfigurationFile.xml";
  }
}
