/*
 * Drives installing, backing up and restoring controller data from the setup screens. It works on
 * local disks, or against a server through send and download windows when OcApiTCP.IsTCPMode() is
 * true. ProcessSysManagerAction and the public import and export methods are the entry points, and
 * they route into BackupInstallAction. That method splits by mode into local copy-and-zip helpers
 * or remote helpers that request a backup list, download files and ask the server to install.
 * Restores collect pairs of source path and in-package path from the Package*ForInstall helpers.
 * PrepareSoftwareInstallPackage zips those pairs with an OpenInstaller configuration file, and
 * ModifyAutoRun points the next start-up at the package.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Drawing;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.OcApiTCP;
using MI.OpenInstaller;
using static Calleno.MMICommon.FileUtilities;
using Calleno.MMICommon.Tools;
using System.Threading;
using System.Runtime.InteropServices;
using Calleno.MMICommon.Install_Backup;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Per-instance state links a request to its callbacks. The Stopped handlers write
    /// strReturnMessage and strReturnErrMsg, and the code that started the transfer reads them.
    /// BackupListMutex, FilePointer and bStartDownload carry the backup-list handshake between
    /// RemoteSysDataBackup and BackupListResultCallback. The waiting box and its thread are static,
    /// so every instance shares them.
    /// </summary>
    public class Frm_Install
    {
        /// <summary>
        /// The server writes this file through OcApiTCP.GetBackupList. BackupStoppedCallback reads
        /// it back line by line and deletes it once parsed, so it only exists during one remote
        /// backup.
        /// </summary>
        private String BackupList = Paths.Res.RootDir + "\\Shared\\dotnet\\BackupList.txt";
        /// <summary>
        /// Disk prefix for the restored registry.dat target. It starts as Paths.Dir.UserDisk.
        /// LocalSysDataInstall replaces it with the first line of Registry\Disk.txt when the
        /// Parameter item is restored and that file exists.
        /// </summary>
        private String TargetUserDisk = Paths.Dir.UserDisk;

        /// <summary>
        /// Working root in TCP mode. Files for a remote backup or restore are staged under its Tmp
        /// subfolder, which is removed again after each remote SysData action.
        /// </summary>
        const string strServerTmp = "\\DiskC\\ServerTmp";
		const int nTimeOut = 3000 ;

        /// <summary>
        /// Download_Stopped fills this with the backup success text, or BackupStoppedCallback does
        /// when there is nothing to download. RemoteSysDataBackup zips the staged files only when
        /// this is non-empty afterwards.
        /// </summary>
        private String strReturnMessage = "";
        public static bool bStopRetry = false;
        /// <summary>
        /// WaitingMsg shows this box on WaitMsgThread while OcApiTCP.Install runs. Install_Stopped
        /// closes it through CloseSafe because the box belongs to another thread's message loop.
        /// </summary>
        static MMI_MessageBox tWaitingMsg;
        /// <summary>
        /// Install_Stopped starts this thread only while the field is still null.
        /// </summary>
        static Thread WaitMsgThread;
        /// <summary>
        /// Handle filled in by OcApiTCP.GetBackupList and passed to FileDownloadEnd in
        /// BackupListResultCallback. Both sides touch it only while holding BackupListMutex.
        /// </summary>
        IntPtr FilePointer = IntPtr.Zero;
        /// <summary>
        /// Error text left by Install_Stopped or SoftForceInstall_Stopped. An empty string means no
        /// error was recorded. Callers check it right after starting a send window.
        /// </summary>
        private String strReturnErrMsg = "";
        /// <summary>
        /// Kept in a field so the callback delegate given to OcApiTCP.GetBackupList stays
        /// referenced after that call returns, until BackupListResultCallback has run.
        /// </summary>
        private OcApiTCP.OCAPITCPFileDownloadStoppedEventHandler m_Stopped;
        /// <summary>
        /// Created anew in each RemoteSysDataBackup. It is held across GetBackupList so the
        /// callback cannot call FileDownloadEnd before FilePointer has been assigned.
        /// </summary>
        private Mutex BackupListMutex;
        /// <summary>
        /// Set by BackupListResultCallback when the list arrived without error. RemoteSysDataBackup
        /// polls it, and BackupStoppedCallback clears it before parsing.
        /// </summary>
        private Boolean bStartDownload = false;

        /// <summary>
        /// Makes the next start-up run the given install package and reports whether that could be
        /// set up. Software installs, the image path's registry package and every restore built by
        /// PrepareCncInstallPackage end here.
        /// </summary>
        public bool ModifyAutoRun(String InstallFileName)
        {
            bool uResult = false;

            // The three branches are exclusive and tested in this order. A Windows version of 6 or
            // more hands the package to CEInit.ReplaceInstallPackage. Otherwise Platform.isLX
            // rewrites the start-up shortcut, and any other system edits the last AutoRunSetting
            // entry.
            if (WinOS.Ver >= 6)//use DeskUpDate instead of openInstaller
            {
                uResult = CEInit.ReplaceInstallPackage(InstallFileName); ;
            }
            else if (Platform.isLX)
            {
                try
                {
                    string[] temp;
                    // Only the first line of the shortcut is read, and the file is then rewritten
                    // with a single line.
                    using (StreamReader sr = new StreamReader("\\DiskC\\WinCE\\StartUp\\Cncmon.lnk", Encoding.UTF8))
                    {
                        temp = sr.ReadLine().Split(' ');
                        // Tokens from index 3 on are joined back onto token 2 with single spaces.
                        // For a line "A B C D E" that leaves temp[0]="A" and temp[2]="C D E", and
                        // token 1 is the part that gets replaced.
                        for (int z = 3; z < temp.Length; z++)
                        {
                            temp[2] = temp[2] + ' ' + temp[z];
                        }
                    }
                    using (StreamWriter sw = new StreamWriter("\\DiskC\\WinCE\\StartUp\\Cncmon.lnk", false, Encoding.UTF8))
                    {
                        // Writes token 0, the quoted package path, then the rejoined tail. For "A
                        // B C D E" and package P the new line is: A "P" C D E.
                        sw.Write(temp[0] + " " + '\"' + InstallFileName + '\"' + " " + temp[2]);
                    }
                    // Any failure while reading or writing the shortcut is caught below. uResult
                    // then stays false, so callers show their auto-run error.
                    uResult = true;
                }
                catch
                {
                }
            }
            else
            {
                int i;
                // The last auto-run entry is taken as the program that normally starts. It is
                // removed and replaced by an entry that launches OpenInstaller.exe.
                AutoRunSetting AR = new AutoRunSetting();

                i = AR.Count;
                RunSetting R = AR.Get(i - 1);
                string f = R.FileName;
                AR.Delete(i - 1);

                R = new RunSetting();
                R.FileName = @"\DiskC\Shared\dotnet\OpenInstaller.exe";
                // The old program's file name follows the quoted package. With package P and
                // previous entry Q, the new command line is "P" Q, so OpenInstaller.exe receives
                // both.
                R.CommandLine = '\"' + InstallFileName + '\"' + " " + f;
                AR.Add(R);
                uResult = true;
            }
            return uResult;
        }
        /// <summary>
        /// 處理系統管理激活主程式.
        /// </summary>
        /// <param name="ActionType">執行動作的代號</param>
        /// <returns></returns>
        public DialogResult ProcessSysManagerAction(string ActionType)
        {
            // Dispatches one system-manager action name. When the machine is busy, the two install
            // actions return DialogResult.OK and backup or restore return Abort, each after a
            // message. A name matching no case returns DialogResult.None.
            bool bReset = false;
            string strMsg = "";

            DialogResult uResult = DialogResult.None;
            bool[] SelectedBackupList = null;
            switch (ActionType)
            {
                case "DoInstallImage":
                    {
                        if (Machine.Status.isBusy)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_CycleStarting"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                            return DialogResult.OK;
                        }

                        // The file dialog fills FileDialogBox.SelectedDirPath and
                        // SelectedFileName, which this branch then reads. The filter comes from
                        // Tools.NK.Filter.
                        uResult = FileDialogBox.ShowInstall(ResMap.Lookup("MMI::Install::MsgTitle"), MMIApi.GetParamExternalDevice(),Tools.NK.Filter);
                        if (uResult == DialogResult.OK)
                        {
                            // Image installs ask for a second confirmation after the file has been
                            // chosen and before Install_Image runs.
                            if (ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::ImgUpgrade::Serious"), ResMap.Lookup("MMI::Setup::Frm_PSetup"), MMI_MessageBox.InputButton.OKCancel) == DialogResult.OK)
                            {
                                Install_Image(FileDialogBox.SelectedDirPath, FileDialogBox.SelectedFileName);
                            }
                        }
                        break;
                    }
                case "DoInstallSoftware":
                    {
                        if (Machine.Status.isBusy)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_CycleStarting"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                            return DialogResult.OK;
                        }

                        // Unlike the image branch, no file filter is passed here.
                        uResult = FileDialogBox.ShowInstall(ResMap.Lookup("MMI::Install::MsgTitle"), MMIApi.GetParamExternalDevice());
                        if (uResult == DialogResult.OK)
                        {
                            // FileDialogBox.SelectPkg is handed on so Install_Software can reuse
                            // an already read package when it has the same path.
                            Install_Software(FileDialogBox.SelectedDirPath, FileDialogBox.SelectedFileName, FileDialogBox.SelectPkg);
                        }
                        break;
                    }
                case "DoBackSys":
                    {
                        if (Machine.Status.isBusy)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Backup::CNCStateCheck"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                            return DialogResult.Abort;
                        }
                        // A null selection list is treated as a failed list and the backup is
                        // refused.
                        SelectedBackupList = Scr_SelectItem.GetSelectItemList();
                        if (SelectedBackupList == null)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstBackFail"), ResMap.Lookup("MMI::Backup::MsgTitle"));
                            return DialogResult.Abort;
                        }
                        // Backs up into the folder from the earlier dialog, with bCover true and
                        // bRemove false. Any resulting text, success or error, is shown once
                        // below.
                        BackupInstallAction(EAction.Backup, "SysData", FileDialogBox.SelectedDirPath, ref bReset, ref strMsg, null, true, false);

                        if (strMsg.Length != 0)
                        {
                            ShowMessageBox.Show(strMsg, ResMap.Lookup("MMI::Backup::MsgTitle"));
                        }
                        // The zip comment is cleared so it does not carry into the next backup.
                        FileDialogBox.FileComment = "";
                        // Returns OK even when strMsg held an error, because that message has
                        // already been shown.
                        return DialogResult.OK;
                    }
                case "DoInstallSys":
                    {
                        if (Machine.Status.isBusy)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Install::CNCStateCheck"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                            return DialogResult.Abort;
                        }
                        // The package is unpacked under strServerTmp in TCP mode and under
                        // Paths.Dir.User otherwise. The later install steps look for files in that
                        // root's Tmp folder.
                        string strMakerRoot = "";
                        if (OcApiTCP.IsTCPMode())
                        {
                            strMakerRoot = strServerTmp;
                        }
                        else
                        {
                            strMakerRoot = Paths.Dir.User;
                        }
                        // Clears leftovers from an earlier restore so that only this package's
                        // files are found in Tmp.
                        Tools.Disk.Dir.CheckAndRemove(strMakerRoot + @"\Tmp");
                        // The free space of the root is compared with 1000 in whatever unit
                        // Tools.Disk.GetFreeSpace returns. Below that the restore stops before
                        // unpacking.
                        if (Tools.Disk.GetFreeSpace(strMakerRoot) < 1000)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Common::LeakMemory"), ResMap.Lookup("MMI::Restore::MsgTitle"));
                            return DialogResult.Abort;
                        }

                        String strFileName = FileDialogBox.SelectedFileName;
                        String strDirPath = FileDialogBox.SelectedDirPath;
                        // The package path is the dialog's folder and file name joined by a
                        // backslash.
                        String strPackageFile = strDirPath + "\\" + strFileName;
                        // A package whose check value fails stops the restore before anything is
                        // unpacked.
                        if (!Calleno.MMICommon.Tools.Disk.File.CheckCRC(strPackageFile))//package file is broken
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Common::CRCFail"), ResMap.Lookup("MMI::Restore::MsgTitle"), MMI_MessageBox.InputButton.OK);
                            return DialogResult.Abort;
                        }
                        // When SB.Type is SB.SBType.SB_Install, the package goes to
                        // SB.LocalInstall and the item list below is not consulted.
                        if (SB.Type == SB.SBType.SB_Install)
                        {
                            Install_Backup.SB.LocalInstall(strDirPath, strFileName, ref strMsg);
                        }
                        else
                        {
                            SelectedBackupList = Scr_SelectItem.GetSelectItemList();
                            if (SelectedBackupList == null)
                            {
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstBackFail"), ResMap.Lookup("MMI::Restore::MsgTitle"));
                                return DialogResult.Abort;
                            }

                            ZipBox uZip = new ZipBox();
                            uZip.PutTitle(ResMap.Lookup("MMI::Restore::MsgTitle"));
                            uZip.PutContext(ResMap.Lookup("MMI::Setup::ReadInstallInfo"));
                            // Only the folders for the selected items, from GetRestoreItemDirList,
                            // are unpacked into Tmp. A non-empty return is an error text.
                            strMsg = uZip.Uncompress(strPackageFile, strMakerRoot + "\\Tmp", Scr_SelectItem.GetRestoreItemDirList());
                            if (strMsg.Length != 0)
                            {
                                ShowMessageBox.Show(strMsg, ResMap.Lookup("MMI::Restore::MsgTitle"));
                                return DialogResult.Abort;
                            }
                            // The install step then reads from Tmp. strDirPath only serves as
                            // ExternalPath, which must exist unless SB.isInternalDisk is set.
                            BackupInstallAction(EAction.Install, "SysData", strDirPath, ref bReset, ref strMsg, null, true, false);
                        }
                        if (strMsg.Length != 0)
                        {
                            ShowMessageBox.Show(strMsg, ResMap.Lookup("MMI::Restore::MsgTitle"));
                        }
                        break;
                    }
            }
            // For DoInstallSys this is still DialogResult.None. Only the two install cases set
            // uResult from the dialog.
            return uResult;
        }
        /// <summary>
        /// Install package files from specify path
        /// </summary>
        /// <param name="ScrFiles">傳入的安裝檔名</param>
        /// <param name="SrcPath">安裝檔所在路徑</param>
        public void PackageFilesToInstall(String[] ScrFiles, String SrcPath)
        {
            // Turns a list of loose system files into one install package and schedules it for the
            // next start. It then disables further installs through WaitReBoot.
            String strMsg = "";
            bool bReset = false;
            if (Machine.Status.isBusy)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_CycleStarting"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                return;
            }
            //分辨檔名,對應安裝檔路徑
            List<string> PackageFiles = new List<String>();
            List<string> DisplayFiles = new List<String>();

            // GetPackageSysFiles fills two parallel lists: the source paths in SrcPath and their
            // target paths inside the package. Names it does not recognise are left out.
            GetPackageSysFiles(ScrFiles, SrcPath, ref PackageFiles, ref DisplayFiles);
            // The configuration file is written into Paths.Dir.User and the package into \DiskC,
            // which then becomes the auto-run target.
            PrepareCncInstallPackage(Paths.Dir.User, ref strMsg, ref bReset, ref PackageFiles, ref DisplayFiles);
            // This also removes the configuration file when packaging stopped before zipping could
            // delete it.
            Tools.Disk.File.CheckAndRemove(Paths.Dir.User + "\\OpenInstallerConfigurationFile.xml");//clear

            if (strMsg.Length != 0)
            {
                ShowMessageBox.Show(strMsg);
                return;
            }
            // The success text is shown only when packaging and the auto-run change both
            // succeeded.
            ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Import::RebootSuccess"));
            WaitReBoot();

        }
        /// <summary>
        /// 只安裝巨集, 並寫log紀錄error.
        /// </summary>
        /// <param name="ScrFiles">傳入的安裝檔名</param>
        /// <param name="SrcPath">安裝檔所在路徑</param>
        public void InstallMacroFromPath(String[] ScrFiles, String SrcPath)
        {

            // Copies macros from SrcPath into the macro directory in local mode, or sends them to
            // the server in TCP mode. On success the message becomes a fixed success text;
            // otherwise the error from BackupInstallAction is shown.
            String strMsg = "";
            bool bReset = false;
            if (Machine.Status.isBusy)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_CycleStarting"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                return;
            }

            // Passes bCover false and bRemove false, so in local mode ListCopyTo is not asked to
            // force-overwrite or to move.
            if (BackupInstallAction(EAction.Install, "Macro", SrcPath, ref bReset, ref strMsg, ScrFiles, false, false))
            {
                strMsg = ResMap.Lookup("MMI::SysFile::MacroName") + ResMap.Lookup("MMI::SysFile::Import::Success");
            }
            ShowMessageBox.Show(strMsg);
        }
        /// <summary>
        /// Export Macro files to specify path
        /// </summary>
        /// <param name="ScrFiles">傳入的需要搬移的檔名</param>
        /// <param name="DesPath">搬移檔目的路徑</param>
        public void ExportMacroTo(String[] ScrFiles, String DesPath)
        {
            String strMsg = "";
            bool bReset = false;

            // Copies the named macro files, or every file in the macro directory when ScrFiles is
            // null, into DesPath\Macro.
            if (BackupInstallAction(EAction.Backup, "Macro", DesPath, ref bReset, ref strMsg, ScrFiles, false, false))
            {
                strMsg = ResMap.Lookup("MMI::SysFile::MacroName") + ResMap.Lookup("MMI::SysFile::Export::Success");
            }
            ShowMessageBox.Show(strMsg);
        }
        /// <summary>
        /// Remap package files to install
        /// </summary>
        /// <param name="strFiles">傳入的安裝檔名</param>
        /// <param name="SrcPath">安裝檔所在路徑</param>
        private void GetPackageSysFiles(String[] strFiles, String SrcPath, ref List<String> PackageFiles, ref List<String> DisplayFiles)
        {
            // Each recognised name appends its source path and its target path to two
            // semicolon-separated strings. Target paths drop their first character, the leading
            // backslash of the configured directory, so they are relative inside the package.
            String tmpPackFile = "";
            String tmpDispFile = "";
            String tmp = "";
            String tmpPath = "";

            for (int i = 0; i < strFiles.Length; i++)
            {
                string strfilename = strFiles[i];
                string tmpstrfilename = strfilename.ToLower();
                // The substring tests below use the lower-cased copy, so they ignore case. The
                // language part is still cut from the original name, so its case is kept.
                if (Calleno.MMICommon.Tools.Str.Equ(strfilename, "cnc.lad"))
                {
                    tmpPackFile += (SrcPath + "\\" + "cnc.lad" + ";");
                    tmpPath = Paths.Dir.Ladder + "\\" + "cnc.lad" + ";";
                    tmpDispFile += tmpPath.Substring(1);
                }
                else if (tmpstrfilename.IndexOf("alarmplc") > -1)
                {
                    // The language part is the text between the prefix and the last dot. For
                    // "AlarmPLC_com.xml", numAP is 0 + 9 and the cut gives "com", which is mapped
                    // to the folder name "Common". The target is then
                    // <RootDir>\OCRes\Common\string\AlarmPLC_com.xml.
                    int numAP = tmpstrfilename.IndexOf("alarmplc_") + 9;
                    tmp = strfilename.Substring(numAP, strfilename.LastIndexOf(".") - numAP);
                    if (Calleno.MMICommon.Tools.Str.Equ(tmp, "com")) tmp = "Common";

                    tmpPackFile += (SrcPath + "\\" + strfilename + ";");
                    tmpPath = (Paths.Res.RootDir + "\\" + "OCRes" + "\\" + tmp + "\\" + "string" + "\\" + strfilename + ";");
                    tmpDispFile += tmpPath.Substring(1);
                    continue;
                }
                else if (Calleno.MMICommon.Tools.Str.Equ(strfilename, "registry.dat"))
                {
                    tmpPackFile += (SrcPath + "\\" + "Registry.dat" + ";");
                    tmpPath = Paths.Dir.User + "\\" + "Registry.dat" + ";";
                    tmpDispFile += tmpPath.Substring(1);
                    continue;
                }
                else if (Calleno.MMICommon.Tools.Str.Equ(strfilename, "param.dat"))
                {
                    tmpPackFile += (SrcPath + "\\" + "param.dat" + ";");
                    tmpPath = Paths.Dir.Param + "\\" + "param.dat" + ";";
                    tmpDispFile += tmpPath.Substring(1);
                    continue;
                }
                else if (Calleno.MMICommon.Tools.Str.Equ(strfilename, "paramext.pxt"))
                {
                    tmpPackFile += (SrcPath + "\\" + "paramext.pxt" + ";");
                    tmpPath = Paths.Dir.SysRes + "\\" + "paramext.pxt" + ";";
                    tmpDispFile += tmpPath.Substring(1);
                    continue;
                }
                else if (tmpstrfilename.IndexOf("paramext_rbit") > -1)
                {
                    int numAP = tmpstrfilename.IndexOf("paramext_rbit_") + 14;
                    tmp = strfilename.Substring(numAP, strfilename.LastIndexOf(".") - numAP);
                    if (Calleno.MMICommon.Tools.Str.Equ(tmp, "com")) tmp = "Common";

                    tmpPackFile += (SrcPath + "\\" + strfilename + ";");
                    tmpPath = (Paths.Res.RootDir + "\\" + "OCRes" + "\\" + tmp + "\\" + "string" + "\\" + strfilename + ";");
                    tmpDispFile += tmpPath.Substring(1);
                    continue;
                }
                else if (tmpstrfilename.IndexOf("paramext") > -1)
                {
                    int numAP = tmpstrfilename.IndexOf("paramext_") + 9;
                    tmp = strfilename.Substring(numAP, strfilename.LastIndexOf(".") - numAP);
                    if (Calleno.MMICommon.Tools.Str.Equ(tmp, "com")) tmp = "Common";

                    tmpPackFile += (SrcPath + "\\" + strfilename + ";");
                    tmpPath = (Paths.Res.RootDir + "\\" + "OCRes" + "\\" + tmp + "\\" + "string" + "\\" + strfilename + ";");
                    tmpDispFile += tmpPath.Substring(1);
                    continue;
                }
                else if (tmpstrfilename.IndexOf("alarmmacro") > -1)
                {
                    // Offset 11 is the length of "alarmmacro_". "AlarmMacro_COM.xml" gives "COM",
                    // which the case-insensitive Str.Equ test maps to Common.
                    int numAP = tmpstrfilename.IndexOf("alarmmacro_") + 11;
                    tmp = strfilename.Substring(numAP, strfilename.LastIndexOf(".") - numAP);
                    if (Calleno.MMICommon.Tools.Str.Equ(tmp, "com")) tmp = "Common";

                    tmpPackFile += (SrcPath + "\\" + strfilename + ";");
                    tmpPath = (Paths.Res.RootDir + "\\" + "OCRes" + "\\" + tmp + "\\" + "string" + "\\" + strfilename + ";");
                    tmpDispFile += tmpPath.Substring(1);
                }
                else if (Calleno.MMICommon.Tools.Str.Equ(strfilename, "SerialParam.dat"))
                {
                    tmpPackFile += (SrcPath + "\\" + "SerialParam.dat" + ";");
                    tmpPath = Paths.Dir.Param + "\\" + "SerialParam.dat" + ";";
                    tmpDispFile += tmpPath.Substring(1);
                    continue;
                }
                else if (Calleno.MMICommon.Tools.Str.Equ(strfilename, "ECam.xml"))
                {
                    tmpPackFile += (SrcPath + "\\" + "ECam.xml" + ";");
                    tmpPath = Paths.Dir.Param + "\\" + "ECam.xml" + ";";
                    tmpDispFile += tmpPath.Substring(1);
                    continue;
                }
            }
            // Removing the final separator keeps Split from producing an empty trailing entry in
            // each list.
            if (tmpPackFile.Length > 0)
            {
                tmpPackFile = tmpPackFile.Remove(tmpPackFile.Length - 1, 1);
            }
            if (tmpDispFile.Length > 0)
            {
                tmpDispFile = tmpDispFile.Remove(tmpDispFile.Length - 1, 1);
            }
            // Both lists are built in the same loop step, so index i of PackageFiles pairs with
            // index i of DisplayFiles.
            PackageFiles.AddRange(tmpPackFile.Split(';'));
            DisplayFiles.AddRange(tmpDispFile.Split(';'));
        }



        /// <summary>
        /// Create Param.txt.
        /// </summary>
        /// <param name="DumpPath">指定的檔案路徑</param>
        /// <param name="strMsg">如寫入失敗,將error輸出為string</param>
        /// <returns></returns>
        private bool DumpParamToTxtFileEx(String DumpPath, ref String strMsg)
        {
            // Writes a tab-separated dump of every parameter in Cnc.Param.GetSchema to DumpPath:
            // one line each with number, current value and title. Low space or an exception
            // returns false with strMsg set.
            int i;
            TParamSpec[] schema = Cnc.Param.GetSchema();
            int[] VersionInfo = new int[10];

            try
            {
                // The text is built in memory first so its size can be compared with the target
                // folder's free space before anything touches the disk.
                MemoryStream mem = new MemoryStream();
                using (StreamWriter file = new StreamWriter(mem))
                {
                    // Only element 8 of the dumped values is written, as the version line.
                    VersionInfo = Cnc.DebugVar.Dump(0x47, 10);
                    file.WriteLine("System Version: " + VersionInfo[8]);
                    file.WriteLine("No\tValue\t\tTitle");
                    //Write param sysmem value
                    for (i = 0; i < schema.Length; i++)
                    {
                        // The localised title from ResMap is preferred. The schema's own title is
                        // used when the lookup returns null.
                        string Title = ResMap.Lookup("Param" + schema[i].No);
                        if (Title == null)
                            Title = schema[i].Title;

                        file.WriteLine(schema[i].No + "\t" + Cnc.Param[schema[i].No] + "\t\t" + Title);
                    }
                    // The folder part is everything before the last backslash. For
                    // "\X\Tmp\Parameter\Param.txt" it is "\X\Tmp\Parameter".
                    String strDirPath = DumpPath.Substring(0, DumpPath.LastIndexOf(@"\"));
                    if (System.Convert.ToUInt64(mem.Length) > Calleno.MMICommon.Tools.Disk.GetFreeSpace(strDirPath))
                    {
                        file.Flush();
                        file.Close();
                        mem.Close();

                        strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                        return false;
                    }
                    // The writer is flushed so that every line is in the memory stream before it
                    // is copied out to the file.
                    file.Flush();
                    FileStream outfile = File.Open(DumpPath, FileMode.OpenOrCreate);
                    mem.WriteTo(outfile);
                    outfile.Close();
                    file.Close();
                    file.Close();
                    mem.Close();
                }
            }
            catch (Exception exp)
            {
                // Any exception becomes a message naming Param.txt, and the failure is reported
                // through the false return.
                strMsg = exp.Message + " Param.txt" + ResMap.Lookup("MMI::Setup::LstCopyFail");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the last segment of the locale directory path. For "\A\B\C" that is "C".
        /// </summary>
        private string GetLanguageDirName()
        {
            string LanguageDir = Calleno.OpenCNC.ResMap.LocaleDirectory;
            string[] DirArray = LanguageDir.Split(@"\".ToCharArray());
            return DirArray[DirArray.Length - 1];
        }
        /// <summary>
        /// Get PLC files path.
        /// </summary>
        /// <returns>PLC file路徑名稱</returns>
        public static List<String> GetBackupPLCFiles()
        {
            // Collects the PLC files that exist: cnc.lad from the ladder directory, plus one
            // AlarmPLC_<name>.xml per subdirectory of Paths.Res.Maker.Root. A folder "Mill" gives
            // Mill\String\AlarmPLC_Mill.xml, and the common folder contributes the suffix COM.
            List<string> uPLCFiles = new List<string>();
            CheckAndAddToList(Paths.Dir.Ladder + "\\" + "cnc.lad", ref uPLCFiles);
            DirectoryInfo m_PLCDir = new DirectoryInfo(Paths.Res.Maker.Root);
            DirectoryInfo[] DirArray = m_PLCDir.GetDirectories();

            for (int i = 0; i < DirArray.Length; i++)
            {
                String strDirName = DirArray[i].Name;
                if (Calleno.MMICommon.Tools.Str.Equ(strDirName, "common"))
                {
                    strDirName = "COM";
                }
                CheckAndAddToList(DirArray[i].FullName + @"\String\" + "AlarmPLC_" + strDirName + ".xml", ref uPLCFiles);
            }
            return uPLCFiles;
        }
        public static List<string> GetBackupMacroAlarmFiles()
        {
            // The same folder scan as GetBackupPLCFiles, looking for AlarmMacro_<name>.xml. Files
            // that do not exist are left out.
            List<string> uMacroAlarmFiles = new List<string>();
            DirectoryInfo m_MacroAlarmDir = new DirectoryInfo(Paths.Res.Maker.Root);
            DirectoryInfo[] DirArray = m_MacroAlarmDir.GetDirectories();

            for (int i = 0; i < DirArray.Length; i++)
            {
                String strDirName = DirArray[i].Name;
                if (Calleno.MMICommon.Tools.Str.Equ(strDirName, "common"))
                {
                    strDirName = "COM";
                }
                CheckAndAddToList(DirArray[i].FullName + @"\String\" + "AlarmMacro_" + strDirName + ".xml", ref uMacroAlarmFiles);
            }
            return uMacroAlarmFiles;
        }
        /// <summary>
        /// Get architecture parameter files
        /// </summary>
        /// <returns>architecture parameter files路徑</returns>
        public static List<string> GetBackupParamExtFiles()
        {
            // Besides collecting paramext.pxt and both ParamExt language files per folder, this
            // creates UserTmp\ParameterExt. The PARAMETEREXT backup later copies into that folder
            // without creating it itself.
            List<string> uParamExtFiles = new List<string>();
            CheckAndAddToList(Paths.Dir.SysRes + "\\paramext.pxt", ref uParamExtFiles);
            Directory.CreateDirectory(Paths.Dir.UserTmp + "\\ParameterExt");
            DirectoryInfo m_ParamDir = new DirectoryInfo(Paths.Res.Maker.Root);
            DirectoryInfo[] DirArray = m_ParamDir.GetDirectories();

            for (int i = 0; i < DirArray.Length; i++)
            {
                String strDirName = DirArray[i].Name;
                if (Calleno.MMICommon.Tools.Str.Equ(strDirName, "common"))
                {
                    strDirName = "COM";
                }
                CheckAndAddToList(DirArray[i].FullName + @"\String\" + "ParamExt_" + strDirName + ".xml", ref uParamExtFiles);
                CheckAndAddToList(DirArray[i].FullName + @"\String\" + "ParamExt_RBit_" + strDirName + ".xml", ref uParamExtFiles);
            }

            return uParamExtFiles;
        }
        /// <summary>
        /// Get DateLog files path
        /// </summary>
        /// <returns>存DateLog的路徑</returns>
        public static List<String> GetBackupDataLogFiles()
        {
            // DataLog0.dat and DataLog1.dat from Paths.Dir.User are included only when present, so
            // the list may be empty.
            List<string> uDataLogFiles = new List<string>();
            if (File.Exists(Paths.Dir.User + "\\DataLog0.dat")) CheckAndAddToList(Paths.Dir.User + "\\DataLog0.dat", ref uDataLogFiles);
            if (File.Exists(Paths.Dir.User + "\\DataLog1.dat")) CheckAndAddToList(Paths.Dir.User + "\\DataLog1.dat", ref uDataLogFiles);
            return uDataLogFiles;
        }
        /// <summary>
        /// Get Authorization files path.
        /// </summary>
        /// <returns>回傳授權檔路徑</returns>
        public static String GetAuthoDataFile()
        {
            // The AUTHODATA backup treats an empty string from here as nothing to back up.
            return AuthoManager.GetMakerBackupXml();
        }
        private void WaitingMsg()
        {
            // Runs on WaitMsgThread. Application.Run gives the box its own message loop, so it
            // keeps responding while the calling thread blocks in OcApiTCP.Install.
            tWaitingMsg = new MMI_MessageBox();
            tWaitingMsg.SetLayout(ResMap.Lookup("MMI::Setup::WaitUntilSuccess"), "", "");
            tWaitingMsg.Activate();
            Application.Run(tWaitingMsg);
        }

        /// <summary>
        /// Stopped handler for send windows. Once the copy to the server ended with status Ok, it
        /// asks the server to install using the Method carried in TStoppedPara, then turns the
        /// result into strReturnErrMsg. A copy that did not end Ok only records the copy-failure
        /// text.
        /// </summary>
        private void Install_Stopped(object sender, Scr_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            if (e.FinishStatus == CopyService.Progress.CopyStatus.Ok)
            {
                // Start WaitingMsg thread
                if (WaitMsgThread == null)
                {
                    WaitMsgThread = new Thread(this.WaitingMsg);
                    WaitMsgThread.Start();
                }
                OcApiTCP.TModifyError uRet;
                // The callback parameter is the TStoppedPara assigned to StoppedParameter before
                // Start. This cast relies on every window using this handler being given one.
                uRet = OcApiTCP.Install(((TStoppedPara)e.CallBackParameter).Method);

                // Close WaitingMsg thread
                if (WaitMsgThread != null) tWaitingMsg.CloseSafe();
                switch (uRet)
                {
                    case OcApiTCP.TModifyError.MOSUCCESS:
                        // Only a software install changes the auto-run entry. It expects the
                        // package under \DiskC with the dialog's selected file name. When that
                        // succeeds the install buttons are disabled, and the reboot notice is
                        // shown in both cases.
                        if (((TStoppedPara)e.CallBackParameter).Method == OcApiTCP.TModifyMethods.MM_SOFTWARE)
                        {
                            if(ModifyAutoRun(@"\DiskC\" + FileDialogBox.SelectedFileName)) WaitReBoot();
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::InstallAfterReboot"),
                                ResMap.Lookup("MMI::Install::MsgTitle"));
                        }
                        break;
                    case OcApiTCP.TModifyError.MONOTSUPPORT:
                        strReturnErrMsg = ((TStoppedPara)e.CallBackParameter).FailMessage;
                        break;
                    case OcApiTCP.TModifyError.MONOTCONNECT:
                        strReturnErrMsg = ResMap.Lookup("MMI::Setup::RemoteNotSupport");
                        break;
                    // MONOFF gets the already-done text for a software install. For other methods
                    // it gets the window's fail message.
                    case OcApiTCP.TModifyError.MONOFF:
                        if (((TStoppedPara)e.CallBackParameter).Method == OcApiTCP.TModifyMethods.MM_SOFTWARE)
                        {
                            strReturnErrMsg = ResMap.Lookup("MMI::Setup::Msg_HadDone");
                        }
                        else
                        {
                            strReturnErrMsg = ((TStoppedPara)e.CallBackParameter).FailMessage;
                        }
                        break;
                    default:
                        strReturnErrMsg = ((TStoppedPara)e.CallBackParameter).FailMessage;
                        break;
                }
            }
            else
            {
                // A failed or cancelled copy never reaches OcApiTCP.Install.
                strReturnErrMsg = ResMap.Lookup("MMI::Setup::CopyFail");
            }
        }
        private void SoftForceInstall_Stopped(object sender, Scr_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            // Used for the registry package sent during a remote restore. It installs without the
            // waiting box and without touching auto-run. It has no separate MONOFF case, so that
            // result falls to the fail message.
            if (e.FinishStatus == CopyService.Progress.CopyStatus.Ok)
            {
                OcApiTCP.TModifyError uRet;
                uRet = OcApiTCP.Install(((TStoppedPara)e.CallBackParameter).Method);
                switch (uRet)
                {
                    case OcApiTCP.TModifyError.MOSUCCESS:
                        if (((TStoppedPara)e.CallBackParameter).Method == OcApiTCP.TModifyMethods.MM_SOFTWARE)
                        {
                            // A successful software install leaves strReturnErrMsg as it was.
                            return;
                        }
                        break;
                    case OcApiTCP.TModifyError.MONOTSUPPORT:
                        strReturnErrMsg = ((TStoppedPara)e.CallBackParameter).FailMessage;
                        break;
                    case OcApiTCP.TModifyError.MONOTCONNECT:
                        strReturnErrMsg = ResMap.Lookup("MMI::Setup::RemoteNotSupport");
                        break;
                    default:
                        strReturnErrMsg = ((TStoppedPara)e.CallBackParameter).FailMessage;
                        break;
                }
            }
            else
            {
                strReturnErrMsg = ResMap.Lookup("MMI::Setup::CopyFail");
            }
        }

        private void BackupListResultCallback(IntPtr Sender, ushort ErrorNo)
        {
            // Waits until RemoteSysDataBackup releases the mutex, which happens only after
            // GetBackupList has returned and FilePointer is set. It then ends the download with
            // that handle.
            BackupListMutex.WaitOne();
            if (FilePointer != IntPtr.Zero)
                OcApiTCP.FileDownload.FileDownloadEnd(FilePointer);
            BackupListMutex.ReleaseMutex();
            // A zero ErrorNo lets the polling loop in RemoteSysDataBackup go on to download. Any
            // other value shows the copy failure here, and the loop then times out.
            if (ErrorNo == 0)
            {
                bStartDownload = true;
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::CopyFail"), ResMap.Lookup("MMI::Backup::MsgTitle"));
                return;
            }
        }



        /// <summary>
        /// File-copying process from server to client.
        /// </summary>
        /// <param name="FileDownloadWindow">下載檔案的視窗</param>
        private void BackupStoppedCallback(Scr_TCPFileDownload FileDownloadWindow)
        {
            // Reads the server's backup list. A line "[Name]" starts a section, and each following
            // non-empty line is a server file path. That path becomes DestFileName, with a local
            // copy path under strServerTmp\Tmp chosen by section. The list file is deleted after
            // reading, and the collected entries go to the download window.
            bStartDownload = false;
            List<TFileTransferParameter> FilesInfo = new List<TFileTransferParameter>();
            FileStream file = File.Open(BackupList, FileMode.Open);

            using (StreamReader sr = new StreamReader(file))
            {
                string strDestDir = "";
                while (!sr.EndOfStream)
                {
                    TFileTransferParameter transferParameter = new TFileTransferParameter();
                    string strLine = "";
                    if ((strLine = sr.ReadLine().Trim()).Length == 0)
                        continue;

                    if (strLine.IndexOf("[") > -1 && strLine.IndexOf("]") > -1)
                    {
                        // The section name is the text between the brackets, so "[PLC]" gives
                        // "PLC".
                        strDestDir = strLine.Substring(strLine.IndexOf("[") + 1, strLine.IndexOf("]") - strLine.IndexOf("[") - 1);
                        continue;
                    }
                    transferParameter.DestFileName = strLine;
                    String TmpFolder = "";
                    String OCRes = "";
                    if (strDestDir == "PLC")//ladder or plc message
                    {
                        TmpFolder = strServerTmp + "\\Tmp" + "\\Ladder";
                        // The offsets keep the backslash. For "...\Ladder\cnc.lad", +6 skips
                        // "Ladder" and leaves "\cnc.lad", so the local path is
                        // \DiskC\ServerTmp\Tmp\Ladder\cnc.lad. String paths go to the same Ladder
                        // folder.
                        if (strLine.LastIndexOf(@"Ladder" + "\\") > -1)
                            transferParameter.LocalFileName = TmpFolder + strLine.Substring(strLine.LastIndexOf(@"Ladder" + "\\") + 6);
                        if (strLine.LastIndexOf(@"String" + "\\") > -1)
                            transferParameter.LocalFileName = TmpFolder + strLine.Substring(strLine.LastIndexOf(@"String" + "\\") + 6);
                    }
                    else if (strDestDir == "Parameter")
                    {
                        // The same rule applies with "Data\" (+4) and "Res\" (+3). When a path
                        // contains both, the Res cut runs second and wins.
                        if (strLine.LastIndexOf(@"Data" + "\\") > -1)
                        {
                            TmpFolder = strServerTmp + "\\Tmp" + "\\Parameter";
                            transferParameter.LocalFileName = TmpFolder + strLine.Substring(strLine.LastIndexOf(@"Data" + "\\") + 4);
                        }
                        if (strLine.LastIndexOf("Res" + "\\") > -1)
                        {
                            TmpFolder = strServerTmp + "\\Tmp" + "\\Parameter";
                            transferParameter.LocalFileName = TmpFolder + strLine.Substring(strLine.LastIndexOf("Res" + '\\') + 3);
                        }
                    }
                    else if (strDestDir == "ParameterExt")
                    {
                    }
                    else if (strDestDir == "Macro")
                    {
                        // Macro files go to Tmp\Macro. Alarm string files found under "String\" go
                        // to Tmp\AlarmMacro.
                        if (strLine.LastIndexOf(@"Macro" + "\\") > -1)
                        {
                            TmpFolder = strServerTmp + "\\Tmp" + "\\Macro";
                            transferParameter.LocalFileName = TmpFolder + strLine.Substring(strLine.LastIndexOf(@"Macro" + "\\") + 5);
                        }
                        if (strLine.LastIndexOf(@"String" + "\\") > -1)
                        {
                            TmpFolder = strServerTmp + "\\Tmp" + "\\AlarmMacro";
                            transferParameter.LocalFileName = TmpFolder + strLine.Substring(strLine.LastIndexOf(@"String" + "\\") + 6);
                        }
                    }
                    else if (strDestDir == "Registry")
                    {
                        TmpFolder = strServerTmp + "\\Tmp" + "\\Registry";
                        // Registry entries keep only the file name from the last backslash on, for
                        // example "\registry.dat".
                        transferParameter.LocalFileName = TmpFolder + strLine.Substring(strLine.LastIndexOf("\\"));
                    }
                    else if (strDestDir == "OCRes")
                    {
                        // An OCRes section is not downloaded. Each of its lines copies the local
                        // resource tree into the staging folder instead. A failure aborts the
                        // parse before the list file is deleted.
                        if (!LocalOCResBackup(strServerTmp, ref OCRes))
                        {
                            ShowMessageBox.Show(OCRes, ResMap.Lookup("MMI::Setup::Frm_PSetup") + "--" + ResMap.Lookup("MMI::Setup::LstBackFail"));
                            return;
                        }
                        continue;
                    }
                    else if (strDestDir == "OPLog")
                    {
                        TmpFolder = strServerTmp + "\\Tmp" + "\\OPLog";
                        // OPLog paths are cut after "User", and the +4 keeps the following
                        // backslash.
                        transferParameter.LocalFileName = TmpFolder + strLine.Substring(strLine.LastIndexOf(@"User" + "\\") + 4);
                    }
                    // The section folder is created before the entry is queued, so the download
                    // has somewhere to write.
                    Tools.Disk.Dir.CheckAndCreate(TmpFolder);
                    FilesInfo.Add(transferParameter);
                }
                sr.Close();
            }
            Tools.Disk.File.CheckAndRemove(BackupList); //clear after reading

            // With no entries there is nothing to download. Success is recorded directly, and
            // RemoteSysDataBackup zips what was staged locally.
            if (FilesInfo.Count > 0)
            {
                TStoppedPara StopInfo = new TStoppedPara();
                StopInfo.SuccessMessage = ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess");
                StopInfo.FailMessage = ResMap.Lookup("MMI::Setup::Lab_Title::SysDataackup") + ResMap.Lookup("MMI::Setup::CopyFail");
                FileDownloadWindow.StoppedParameter = StopInfo;
                FileDownloadWindow.Text = ResMap.Lookup("MMI::Backup::MsgTitle");
                // The download runs with the fail and success texts set above. Download_Stopped
                // reports its outcome through strReturnMessage.
                FileDownloadWindow.Start(FilesInfo);
            }
            else
            {
                strReturnMessage = ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess");
            }
        }
        private void Download_Stopped(object sender, Scr_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            // On success the message tells RemoteSysDataBackup to zip the staging folder. On
            // failure the staging folder is removed and the message cleared, so no zip is built.
            if (e.FinishStatus == CopyService.Progress.CopyStatus.Ok)
            {
                strReturnMessage = ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess");
            }
            else
            {
                Tools.Disk.Dir.CheckAndRemove(strServerTmp + @"\Tmp"); //clear Tmp on server
                strReturnMessage = "";
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::CopyFail"), ResMap.Lookup("MMI::Backup::MsgTitle"));
            }
        }

        /// <summary>
        /// Zip process.
        /// </summary>
        /// <param name="strMsg">如Zip失敗時會回傳strMsg的error訊息</param>
        /// <param name="TmpFolder">Tmp資料夾路徑</param>
        private void PackageFiles(ref String strMsg, String TmpFolder, String ZipFile)
        {
            // Does nothing when an earlier step already left an error in strMsg. Otherwise it zips
            // every file under TmpFolder into the chosen folder under ZipFile, removes TmpFolder,
            // and renames the zip with its check value.
            if (strMsg.Length != 0)
                return;
            //將Tmp資料夾裡所有檔案壓縮
            List<string> tmpFilePaths = new List<string>();
            Tools.Disk.GetAllSubFiles(tmpFilePaths, TmpFolder);
            string[] FilesMessage = tmpFilePaths.ToArray();
            string[] DispFileMassage = new string[FilesMessage.Length];

            //path parse
            string tmp2FilePath;
            for (int i = 0; i < DispFileMassage.Length; i++)
            {
                tmp2FilePath = FilesMessage[i];
                // Names inside the zip are relative to the staging root.
                // "\DiskC\ServerTmp\Tmp\Ladder\cnc.lad" becomes "Ladder\cnc.lad", because +5 skips
                // "\Tmp\".
                DispFileMassage[i] = tmp2FilePath.Substring(tmp2FilePath.IndexOf(@"\Tmp") + 5);
            }
            String DesFolderPath = FileDialogBox.SelectedDirPath + "\\" + ZipFile;

            //開始Package
            ZipBox uZip = new ZipBox();
            String ZipMsg = "";

            uZip.PutContext(ResMap.Lookup("MMI::Zip") + DesFolderPath);
            if ((ZipMsg = uZip.Compress(FilesMessage, DispFileMassage, DesFolderPath, 5, "")).Length != 0)
            {
                strMsg = ZipMsg;
                return;
            }
            // The staging folder is removed only when compression succeeded. On a compression
            // error it stays for the caller's clean-up.
            Tools.Disk.Dir.CheckAndRemove(TmpFolder);//clear after zipping
            String KeyString = "";

            //Get CRC string from CRC Key
            bool TmpRet = Tools.Disk.File.GetCRC(DesFolderPath, ref KeyString);
            // Without a check value the zip keeps its temporary name and strMsg reports the
            // failure.
            if (TmpRet == false)
            {
                strMsg = ResMap.Lookup("MMI::Common::CalCRCFail");
                return;
            }
            // The base name is cut at the '.' position found in ZipFile, if it has one, which is the
            // same string as SelectedFileName here. Then "CRC" in the name is replaced by the
            // checksum, so "Backup_CRC.zip" becomes "Backup_<crc>.zip".
            int iDot = ZipFile.IndexOf(".");
            string tmpFileName = iDot >= 0 ? FileDialogBox.SelectedFileName.Substring(0, iDot) : FileDialogBox.SelectedFileName;
            tmpFileName = tmpFileName.Replace("CRC", KeyString);
            Tools.Disk.File.CheckAndMove(DesFolderPath, FileDialogBox.SelectedDirPath + "\\" + tmpFileName + ".zip");
        }
        /// <summary>
        /// Copy image file from client to server
        /// </summary>
        private void Install_Image(String szDir, String szFile)
        {
            String SrcFilePath = szDir + "\\" + szFile;
            String szStrMsg = ResMap.Lookup("MMI::Install::MsgTitle");
            Scr_TCPFileSend FileSendWindow;

            // The confirmation text joins the file-found line and the do-not-remove-device line.
            string strInstallMsg = ResMap.Lookup("MMI::Setup::InstallFileFound") + "\n" + ResMap.Lookup("MMI::Setup::Image::DontRemoveDevice");
            if (OcApiTCP.IsTCPMode())
            {
                FileSendWindow = new Scr_TCPFileSend();
                FileSendWindow.Stopped += new EventHandler<Scr_Progress<TFileTransferParameter>.StoppedArgs>(Install_Stopped);
                List<TFileTransferParameter> FilesInfo = new List<TFileTransferParameter>();
                ShowMessageBox.Show("Dipole not support Image update", szStrMsg);
            }
            else
            {
                // Locally the file must pass Tools.NK.IsSupportImage, then a Yes confirmation. A
                // rejected file shows the file-error text.
                if (Tools.NK.IsSupportImage(SrcFilePath))
                {
                    DialogResult uResult = ShowMessageBox.Show(strInstallMsg, szStrMsg, MMI_MessageBox.InputButton.YesNo);
                    if (uResult == DialogResult.Yes)
                    {
                        String StrConfigFile = "";
                        // Before the image is written, the registry settings are packed into a
                        // package in \DiskC and made the auto-run target. If either step fails,
                        // the image is not touched.
                        if (!PackCncPackage("\\DiskC", "OpenCNC Registry", ref StrConfigFile))
                        {
                            ShowMessageBox.Show((ResMap.Lookup("MMI::Common::Registry") + ResMap.Lookup("MMI::Setup::LstBackFail")), szStrMsg);
                            return;
                        }
                        if (!ModifyAutoRun(StrConfigFile))
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup"), szStrMsg);
                            return;
                        }
                        String ErrCode = "";
                        // ErrCode receives the failure code that the message below shows.
                        bool bRet = Tools.NK.UpgradeImage(SrcFilePath, ref ErrCode);
                        if (bRet == false)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::ImgUpgrade::UpgradeFail") + "\nErrcode = " + ErrCode);
                            // On upgrade failure the registry package file is deleted.
                            Tools.Disk.File.CheckAndRemove(StrConfigFile);
                        }
                        else
                        {
                            // Success leaves a \DiskC\Reboot.img marker file, disables the install
                            // buttons and shows the restart dialog.
                            File.Create(@"\DiskC\Reboot.img");
                            WaitReBoot();
                            Upgrade.ShowRestartDialog();
                        }
                    }
                }
                else
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::FileError"), szStrMsg);
                }
            }
        }
        private void Install_Software(String szSrcDir, String szSrcFile, Package SelectPkg)
        {
            string SrcFilePath = szSrcDir + "\\" + szSrcFile;
            string szStrMsg = ResMap.Lookup("MMI::Install::MsgTitle");

            // A package object from the dialog is reused only when its path is the same file;
            // otherwise the file is read again. A package whose check value is not ready is
            // rejected before either mode runs.
            if (SelectPkg == null || !SelectPkg.szPkgFullPath.Equals(SrcFilePath))
                SelectPkg = new Package(SrcFilePath);

            if (SelectPkg == null || !SelectPkg.isCRCReady)
            {
                string szStrWarning = ResMap.Lookup("MMI::Setup::Software::Failed::Package");
                ShowMessageBox.Show(szStrWarning, szStrMsg);
                return;
            }
            // In TCP mode the file is sent with method MM_SOFTWARE, and Install_Stopped performs
            // the install, the auto-run change and the messages. The local CPU, product and model
            // checks below do not run in this mode.
            if (OcApiTCP.IsTCPMode())
            {
                Scr_TCPFileSend FileSendWindow = new Scr_TCPFileSend();
                FileSendWindow.Stopped += new EventHandler<Scr_Progress<TFileTransferParameter>.StoppedArgs>(Install_Stopped);
                List<TFileTransferParameter> FilesInfo = new List<TFileTransferParameter>();

                string szStrInstallMsg = ResMap.Lookup("MMI::Setup::InstallFileFound") + '\n'
                    + ResMap.Lookup("MMI::Setup::Software::Version") + ": " + SelectPkg.Version;

                if (ShowMessageBox.Show(szStrInstallMsg, szStrMsg,
                    MMI_MessageBox.InputButton.YesNo) == DialogResult.Yes)
                {
                    TFileTransferParameter uPara = new TFileTransferParameter();
                    uPara.LocalFileName = SrcFilePath;
                    // The server-side name is "Software." followed by the package file name.
                    uPara.DestFileName = "Software." + szSrcFile;
                    FilesInfo.Add(uPara);

                    TStoppedPara StopInfo = new TStoppedPara();
                    StopInfo.SuccessMessage = ResMap.Lookup("MMI::Setup::Msg_Reboot");
                    StopInfo.FailMessage = ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup");
                    StopInfo.Method = OcApiTCP.TModifyMethods.MM_SOFTWARE;

                    FileSendWindow.StoppedParameter = StopInfo;
                    FileSendWindow.Text = ResMap.Lookup("MMI::Setup::Frm_PSetup");
                    FileSendWindow.Start(FilesInfo);

                    // strReturnErrMsg is read right after Start returns, so it only shows an error
                    // that Install_Stopped has already recorded by then.
                    if (strReturnErrMsg.Length != 0)
                    {
                        ShowMessageBox.Show(strReturnErrMsg, ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                    }
                }
            }
            else
            {
                try
                {
                    string MsgInfo = "";
                    //verify package
                    switch (SelectPkg.ReadAndCheckInfo())
                    {
                        case Package.Err.IncorrectCPU:
                            MsgInfo = ResMap.Lookup("MMI::Setup::Software::IncorrectCPU");
                            ShowMessageBox.Show(MsgInfo, szStrMsg);
                            return;
                        case Package.Err.IncorrectProduct:
                            MsgInfo = ResMap.Lookup("MMI::Setup::Software::IncorrectProduct");
                            ShowMessageBox.Show(MsgInfo, szStrMsg);
                            return;
                        case Package.Err.IncorrectWindowsVER:
                            MsgInfo = ResMap.Lookup("MMI::Setup::Software::IncorrectWindowsVER");
                            ShowMessageBox.Show(MsgInfo, szStrMsg);
                            return;
                        case Package.Err.IncorrectMachineModel:
                            MsgInfo = ResMap.Lookup("MMI::Setup::Software::IncorrectMachineModel");
                            ShowMessageBox.Show(MsgInfo, szStrMsg);
                            return;
                        default:
                            int count = 0;
                            // Once the basic checks pass, the package's external checker runs.
                            // Unknow shows "count:message", for example "2:text", and UnzipFail
                            // shows its own text.
                            switch (SelectPkg.RunExtChecker(ref count, ref MsgInfo))
                            {
                                case Checker.Err.Unknow:
                                    MsgInfo = count + ":" + MsgInfo;
                                    ShowMessageBox.Show(MsgInfo, szStrMsg);
                                    return;
                                case Checker.Err.UnzipFail:
                                    MsgInfo = ResMap.Lookup("MMI::UnZipFileFail");
                                    ShowMessageBox.Show(MsgInfo, szStrMsg);
                                    return;
                                default:
                                    break;
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    string szStrWarning = ResMap.Lookup("MMI::Setup::Software::Failed::Package") + "\n(" + ex.Message + ")";
                    ShowMessageBox.Show(szStrWarning, szStrMsg);
                    return;
                }

                string szStrInstallMsg = ResMap.Lookup("MMI::Setup::InstallFileFound") + '\n'
                    + ResMap.Lookup("MMI::Setup::Software::Version") + ": " + SelectPkg.Version;

                if (ShowMessageBox.Show(szStrInstallMsg, szStrMsg,
                    MMI_MessageBox.InputButton.YesNo) == DialogResult.Yes)
                {
                    // The package is copied to the root of \DiskC, overwriting a file of the same
                    // name, and auto-run is pointed at that copy.
                    string DesFilePath = @"\DiskC\" + szSrcFile;
                    try
                    {
                        File.Copy(SrcFilePath, DesFilePath, true);
                    }
                    catch (Exception ex)
                    {
                        FileInfo uInfo = new FileInfo(SrcFilePath);
                        string szStrErr = "";
                        // When the copy throws, free space on \DiskC no larger than the package
                        // picks the disk-full text; otherwise a general copy failure is shown. The
                        // exception message comes first in either case.
                        if (Tools.Disk.GetFreeSpace(@"\DiskC") <= (ulong)uInfo.Length)
                        {
                            szStrErr = ex.Message + '\n' + ResMap.Lookup("MMI::Common::DiskCLeakMemory");
                        }
                        else
                        {
                            szStrErr = ex.Message + "\n" + ResMap.Lookup("MMI::Install::CopyZipFail");
                        }
                        ShowMessageBox.Show(szStrErr, szStrMsg);
                        return;
                    }
                    // OpenInstaller is unpacked from the package before auto-run is changed to
                    // launch it.
                    SelectPkg.UnzipOpenInstaller();
                    if (ModifyAutoRun(DesFilePath))
                    {
                        WaitReBoot();
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::InstallAfterReboot"), szStrMsg);
                    }
                    else
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup"), szStrMsg);
                    }
                }
            }
        }

        /// <summary>
        /// Backup and Install actions in default path
        /// </summary>
        /// <param name="Action">進行儲存或安裝的參數代號</param>
        /// <param name="Type">指定Macro或SysData</param>
        /// <param name="ExternalPath">指定檔案所在路徑</param>
        /// <param name="bReset">如需Reset系統可將bReset参数设为true</param>
        /// <param name="strMsg">執行completed後會回傳strMsg的error訊息</param>
        /// <param name="strPartialFiles">如需指定的檔名存檔可利用此參數設定</param>
        /// <param name="bCover">如需複蓋檔案可利用此參數設定,預設為true</param>
        /// <param name="bRemove">如需搬移檔案可利用此參數設定,預設為false</param>
        /// <returns></returns>
        private bool BackupInstallAction(EAction Action, String Type, String ExternalPath,
            ref bool bReset, ref String strMsg, String[] strPartialFiles, bool bCover, bool bRemove)
        {
            // Routes one backup or install request by mode and type. The external folder must
            // exist unless SB.isInternalDisk is set; otherwise strMsg gets the missing-device text
            // and false is returned. Combinations not handled below reach the final return true.
            if (!SB.isInternalDisk && !Directory.Exists(ExternalPath))
            {
                strMsg = MMIApi.ExternalDeviceNotExist();
                return false;
            }

            String NCPLCPath = Paths.Dir.Ladder;
            String MacroPath = Paths.Dir.Macro;
            ulong fSize = 0;

            // The TCP branch talks to the server through transfer windows. The local branch copies
            // files directly with FileCopyBox.
            if (OcApiTCP.IsTCPMode())
            {
                Scr_TCPFileSend FileSendWindow = null;
                Scr_TCPFileDownload FileDownloadWindow = null;

                List<TFileTransferParameter> FilesInfo = null;
                // Installs get a send window with Install_Stopped, backups a download window with
                // Download_Stopped. Only the window for this Action is created, and the other
                // stays null.
                if (Action == EAction.Install)
                {
                    FileSendWindow = new Scr_TCPFileSend();
                    FileSendWindow.Stopped += new EventHandler<Scr_Progress<TFileTransferParameter>.StoppedArgs>(Install_Stopped);
                    FilesInfo = new List<TFileTransferParameter>();
                }
                else
                {
                    FileDownloadWindow = new Scr_TCPFileDownload();
                    FileDownloadWindow.Stopped += new EventHandler<Scr_Progress<TFileTransferParameter>.StoppedArgs>(Download_Stopped);
                    List<Scr_SelectItem.SelectItem> ListSelectedItem = new List<Scr_SelectItem.SelectItem>();
                }
                switch (Type)
                {
                    case "Macro":
                        if (Action != EAction.Install)
                            break;

                        DirectoryInfo macroDir = new DirectoryInfo(ExternalPath);
                        // An empty external macro folder ends the install without sending
                        // anything.
                        if (macroDir.GetFiles("*").Length <= 0)
                            break;

                        TFileTransferParameter transferParameter = new TFileTransferParameter();

                        //防呆
                        if (strPartialFiles != null)
                            for (int i = 0; i < strPartialFiles.Length; i++)
                            {
                                String strfile = strPartialFiles[i];
                                transferParameter.LocalFileName = ExternalPath + "\\" + strfile;
                                transferParameter.DestFileName = "Macro." + strfile;
                                FilesInfo.Add(transferParameter);
                            }
                        else
                            foreach (FileInfo m_File in macroDir.GetFiles("*"))
                            {
                                transferParameter.LocalFileName = ExternalPath + "\\" + m_File.Name;
                                transferParameter.DestFileName = "Macro." + m_File.Name;
                                FilesInfo.Add(transferParameter);
                            }
                        TStoppedPara StopInfo = new TStoppedPara();
                        StopInfo.SuccessMessage = ResMap.Lookup("MMI::Setup::Lab_Title::MacroRestore") + FilesInfo.Count + "files " + ResMap.Lookup("MMI::Setup::RestoreSuccess");
                        StopInfo.FailMessage = ResMap.Lookup("MMI::Setup::Lab_Title::MacroRestore") + ResMap.Lookup("MMI::Setup::CopyFail");
                        // MM_MACRO tells Install_Stopped which server install to request once the
                        // files have arrived.
                        StopInfo.Method = OcApiTCP.TModifyMethods.MM_MACRO;

                        FileSendWindow.StoppedParameter = StopInfo;
                        FileSendWindow.Text = ResMap.Lookup("MMI::Setup::Lab_Title::MacroRestore");
                        FileSendWindow.Start(FilesInfo);

                        break;
                    case "SysData":
                        // Remote SysData always makes sure strServerTmp exists. Both directions
                        // remove its Tmp folder before returning, whatever the result.
                        Tools.Disk.Dir.CheckAndCreate(strServerTmp);
                        if (Action == EAction.Backup)
                        {
                            bool uRet = RemoteSysDataBackup(FileDownloadWindow, ref bReset, ref strMsg);
                            Tools.Disk.Dir.CheckAndRemove(strServerTmp + "\\Tmp");
                            return uRet;
                        }
                        else if (Action == EAction.Install)
                        {
                            bool uRet = RemoteSysDataInstall(FileSendWindow, ref bReset, ref strMsg);
                            Tools.Disk.Dir.CheckAndRemove(strServerTmp + "\\Tmp");
                            return uRet;
                        }

                        break;
                }
            }
            else
            {
                switch (Type)
                {
                    case "Macro":
                        // Local macro backup copies the named files, or the whole macro directory,
                        // into ExternalPath\Macro. The macro directory's total size must fit
                        // first.
                        if (Action == EAction.Backup)
                        {
                            List<String> CopyFile = new List<string>();
                            DirectoryInfo macroDir = new DirectoryInfo(MacroPath);
                            FileInfo[] CopyFiles = macroDir.GetFiles("*");

                            //防呆
                            if (strPartialFiles != null)
                                for (int j = 0; j < strPartialFiles.Length; j++)
                                {
                                    String Temp = strPartialFiles[j];
                                    CopyFile.Add(MacroPath + "\\" + Temp);
                                }
                            else
                                for (int k = 0; k < CopyFiles.Length; k++)
                                {
                                    FileInfo cFile = CopyFiles[k];
                                    CopyFile.Add(MacroPath + "\\" + cFile.Name);
                                }
                            Tools.Disk.Dir.CheckAndCreate(ExternalPath + @"\Macro");
                            fSize = Tools.Disk.Dir.GetSize(MacroPath);
                            if (fSize > Calleno.MMICommon.Tools.Disk.GetFreeSpace(ExternalPath + @"\Macro"))
                            {
                                strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }
                            //'文件夹是否复制，如为true则复制时强制覆盖 指定文件夹是否需要移动
                            //  bolCover 是否复制,如为true则复制时强制覆盖,
                            //  bolRemove 指定文件夹是否需要移动
                            if (FileCopyBox.ListCopyTo(CopyFile, ExternalPath + @"\Macro", bCover, bRemove))
                            {
                                // The success text carries the number of files copied.
                                strMsg = ResMap.Lookup("MMI::Setup::Lab_Title::MacroBackup") + CopyFile.Count + "files " + ResMap.Lookup("MMI::Setup::BackupSuccess");
                            }
                            else
                            {
                                strMsg = ResMap.Lookup("MMI::Setup::LstCopyFail");
                                return false;
                            }
                        }
                        else if (Action == EAction.Install)
                        {
                            // Local macro install copies from ExternalPath into Paths.Dir.Macro,
                            // creating it if needed. The space check sums only the files being
                            // copied. bRemove is passed through, so LocalSysDataInstall moves the
                            // staged macros instead of copying them.
                            List<String> CopyFile = new List<string>();
                            DirectoryInfo macroDir = new DirectoryInfo(ExternalPath);

                            //防呆
                            if (strPartialFiles != null)
                                for (int j = 0; j < strPartialFiles.Length; j++)
                                {
                                    String Temp = strPartialFiles[j];
                                    CopyFile.Add(ExternalPath + @"\" + Temp);
                                }
                            else
                                foreach (FileInfo m_File in macroDir.GetFiles("*"))
                                {
                                    CopyFile.Add(ExternalPath + @"\" + m_File.Name);
                                }

                            if (!Directory.Exists(MacroPath))
                                Directory.CreateDirectory(MacroPath);

                            fSize = Tools.Disk.GetSize(CopyFile);
                            if (fSize > Calleno.MMICommon.Tools.Disk.GetFreeSpace(MacroPath))
                            {
                                strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }
                            //'文件夹是否复制，如为true则复制时强制覆盖 指定文件夹是否需要移动
                            //  bolCover 是否复制,如为true則复制时强制覆盖,
                            //  bolRemove 指定文件夹是否需要移动
                            if (FileCopyBox.ListCopyTo(CopyFile, MacroPath, bCover, bRemove))
                            {
                                strMsg = ResMap.Lookup("MMI::Setup::Lab_Title::MacroRestore") + CopyFile.Count + "files " + ResMap.Lookup("MMI::Setup::InstallSuccess");
                            }
                            else
                            {
                                strMsg = ResMap.Lookup("MMI::Setup::LstCopyFail");
                                return false;
                            }
                        }
                        break;

                    case "SysData":
                        // Local system backup and restore both clear Paths.Dir.UserTmp afterwards,
                        // whether they succeeded or not.
                        if (Action == EAction.Backup)
                        {
                            bool bRet = LocalSysDataBackup(ref bReset, ref strMsg);
                            if (bRet)
                            {
                                strMsg = ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess");
                            }
                            //Delete folders
                            Tools.Disk.Dir.CheckAndRemove(Paths.Dir.UserTmp);
                            return bRet;
                        }
                        else if (Action == EAction.Install)
                        {
                            bool bRet = LocalSysDataInstall(ref bReset, ref strMsg);
                            if (bRet)
                            {
                                strMsg = ResMap.Lookup("MMI::Setup::InstallCommonSuccess");
                            }
                            //Delete folders
                            Tools.Disk.Dir.CheckAndRemove(Paths.Dir.UserTmp);
                            // LocalSysDataInstall sets bReset back to false whenever it fails, so
                            // this restore-title text only replaces the message after a successful
                            // restore that needs a reset.
                            if (bReset)
                            {
                                strMsg = ResMap.Lookup("MMI::Restore::MsgTitle") + ResMap.Lookup("MMI::Setup::InstallSuccess");
                            }
                            return bRet;
                        }
                        break;
                }

            }
            return true;
        }
        /// <summary>
        /// Remote system data backup for default path
        /// </summary>
        /// <param name="FileDownloadWindow"></param>
        /// <param name="bServerReset"></param>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        private bool RemoteSysDataBackup(Scr_TCPFileDownload FileDownloadWindow, ref bool bServerReset, ref string strMsg)
        {
            // Builds a backup zip from server data. Local steps write some items straight into
            // strServerTmp\Tmp, and server items are chosen by a bit mask, listed by the server
            // and downloaded. The staging folder is then zipped.
            BackupListMutex = new Mutex(false);    //Backup List File Synchronous Mutex
            // A file name without a dot gets ".zip" appended; any other extension is refused.
            if (FileDialogBox.SelectedFileName.IndexOf(".") < 0)
                FileDialogBox.SelectedFileName += ".zip";
            else if (Tools.Disk.File.ExtNotEqu(FileDialogBox.SelectedFileName, ".zip"))
            {
                strMsg = ResMap.Lookup("MMI::Common::NotSupportFile");
                return false;
            }

            // The staging folder is recreated empty so files from an earlier run do not end up in
            // this zip.
            if (!Calleno.MMICommon.Tools.Disk.Dir.CheckAndReCreate(strServerTmp + "\\Tmp"))
            {
                strMsg = Paths.Dir.User + ResMap.Lookup("MMI::Common::LeakTempMemory");
                return false;
            }
            if (Directory.Exists(strServerTmp + "\\Tmp"))
            {
                bool[] SelectedItemList = Scr_SelectItem.GetSelectItemList();
                if (SelectedItemList == null)
                    return false;                   // 逾時未選擇項目
                uint Methods = 0;

                List<TFileTransferParameter> FilesInfo = new List<TFileTransferParameter>();
                //將所選的項目撈至指定文件夾
                for (int i = 0; i < SelectedItemList.Length; i++)
                {
                    List<string> CopyFile = new List<string>();
                    // Positions in the selection array are fixed: 2 Ladder, 3 Parameter, 5 Macro,
                    // 6 Registry, 7 OCRes, 8 HistoryAlarm, 9 OpLog. Each selected server item adds
                    // its TModifyMethods flag to Methods.
                    if (i == 2 && SelectedItemList[i])   // Ladder
                    {
                        Methods |= Convert.ToUInt32(OcApiTCP.TModifyMethods.MM_PLC);
                    }
                    else if (i == 3 && SelectedItemList[i])  //Parameter
                    {
                        Methods |= Convert.ToUInt32(OcApiTCP.TModifyMethods.MM_PARAMETER);
                        String MakerPath = strServerTmp + "\\Tmp" + "\\Parameter";
                        Tools.Disk.Dir.CheckAndCreate(MakerPath);

                        // Parameter values are also dumped locally to Param.txt in the staging
                        // folder. A failure shows the message, clears strMsg and returns false.
                        if (!DumpParamToTxtFileEx(MakerPath + "\\" + "Param.txt", ref strMsg))
                        {
                            ShowMessageBox.Show(strMsg, ResMap.Lookup("MMI::Setup::Frm_PSetup") + "--" + ResMap.Lookup("MMI::Setup::LstBackFail"));
                            strMsg = "";
                            return false;
                        }
                    }
                    else if (i == 4 && SelectedItemList[i])  //ParameterExt
                    {
                    }
                    else if (i == 5 && SelectedItemList[i])  //Macro
                    {
                        Methods += Convert.ToUInt32(OcApiTCP.TModifyMethods.MM_MACRO);

                        if (Calleno.MMICommon.Tools.Disk.Dir.Exists(strServerTmp + @"\Tmp\Macro"))
                        {
                            DirectoryInfo BakMacroPath = new DirectoryInfo(strServerTmp + @"\Tmp\Macro");
                            FileInfo[] FilesArray = BakMacroPath.GetFiles("*");
                            if (FilesArray.Length > 0)
                            {
                                for (int k = 0; k < FilesArray.Length; k++)
                                {
                                    FileInfo m_File = FilesArray[k];
                                    TFileTransferParameter transferParameter = new TFileTransferParameter();
                                    transferParameter.LocalFileName = strServerTmp + "\\Tmp\\Macro" + "\\" + m_File.Name;
                                    transferParameter.DestFileName = @"Tmp\Macro" + "\\" + m_File.Name;
                                    FilesInfo.Add(transferParameter);
                                }
                            }
                        }
                        if (Calleno.MMICommon.Tools.Disk.Dir.Exists(strServerTmp + @"\Tmp\AlarmMacro"))
                        {
                            DirectoryInfo BakMacroPath = new DirectoryInfo(strServerTmp + @"\Tmp\AlarmMacro");
                            FileInfo[] FilesArray = BakMacroPath.GetFiles("*");
                            if (FilesArray.Length > 0)
                            {
                                for (int k = 0; k < FilesArray.Length; k++)
                                {
                                    FileInfo m_File = FilesArray[k];
                                    TFileTransferParameter transferParameter = new TFileTransferParameter();
                                    transferParameter.LocalFileName = strServerTmp + "\\Tmp\\AlarmMacro" + "\\" + m_File.Name;
                                    transferParameter.DestFileName = @"Tmp\AlarmMacro" + "\\" + m_File.Name;
                                    FilesInfo.Add(transferParameter);
                                }
                            }
                        }
                        continue;
                    }
                    else if (i == 6 && SelectedItemList[i])  //Registry
                    {
                        Methods += Convert.ToUInt32(OcApiTCP.TModifyMethods.MM_REGISTRY);
                    }
                    else if (i == 7 && SelectedItemList[i])  //OCRes
                    {
                        // The OCRes tree is copied locally into the staging folder, and MM_OCRES
                        // is added to the mask only after that copy succeeded.
                        if (!LocalOCResBackup(strServerTmp, ref strMsg))
                        {
                            ShowMessageBox.Show(strMsg, ResMap.Lookup("MMI::Setup::Frm_PSetup") + "--" + ResMap.Lookup("MMI::Setup::LstBackFail"));
                            return false;
                        }
                        Methods |= Convert.ToUInt32(OcApiTCP.TModifyMethods.MM_OCRES);
                    }
                    else if (i == 8 && SelectedItemList[i])  //HistoryAlarm
                    {
                        // History and pending alarms are written locally as text files under
                        // Tmp\HistoryAlarm and need no server flag. Each failure shows its
                        // message, clears strMsg and stops.
                        strMsg = DumpHistAlarmText(strServerTmp);//CNC internal copy，server-side
                        if (strMsg.Length != 0)
                        {
                            ShowMessageBox.Show(strMsg, ResMap.Lookup("MMI::Setup::Frm_PSetup") + "--" + ResMap.Lookup("MMI::Setup::LstBackFail"));
                            strMsg = "";
                            return false;
                        }
                        strMsg = DumpPeddingAlarmText(strServerTmp);
                        if (strMsg.Length != 0)
                        {
                            ShowMessageBox.Show(strMsg, ResMap.Lookup("MMI::Setup::Frm_PSetup") + "--" + ResMap.Lookup("MMI::Setup::LstBackFail"));
                            strMsg = "";
                            return false;
                        }
                    }
                    else if (i == 9 && SelectedItemList[i])  //OpLog
                    {
                        Methods += Convert.ToUInt32(OcApiTCP.TModifyMethods.MM_OPLOG);
                    }
                    else if (i == 10)    //DriverParam
                    {
                    }
                    else if (i == 11)    //Parameter backup
                    {
                    }
                }
                // With at least one server flag set, the backup list is requested. Otherwise only
                // local files were staged, and they are zipped directly.
                if (Methods != 0)
                {
                    //Before Get Backup list, File Downloader must respond.
                    BackupListMutex.WaitOne();
                    m_Stopped = new OcApiTCP.OCAPITCPFileDownloadStoppedEventHandler(BackupListResultCallback);
                    // The server writes the list to the BackupList path and reports through
                    // m_Stopped. FilePointer receives the handle that the callback later ends.
                    OcApiTCP.GetBackupList(ref FilePointer, Methods, BackupList, m_Stopped);
                    BackupListMutex.ReleaseMutex();
                    // Polls the flag up to nine times, 500 ms apart, about 4.5 seconds in all. If
                    // the list has not arrived by then, the backup fails with the fetch-list text.
                    for (int x = 1; ((bStartDownload == false) && (x < 10)); x++)
                    {
                        Thread.Sleep(500);
                    }
                    if (bStartDownload)
                    {
                        // Parsing and downloading run right here on the calling thread, once the
                        // flag is set.
                        BackupStoppedCallback(FileDownloadWindow);
                    }
                    else
                    {
                        strMsg = ResMap.Lookup("MMI::Setup::LstBackFail") + ResMap.Lookup("MMI::Setup::fetchBackupListFail");
                        return false;
                    }

                    // strReturnMessage is set only when the download finished or had nothing to
                    // fetch, so a failed download skips zipping.
                    if (strReturnMessage.Length != 0)
                    {
                        String TmpFolder = "";
                        TmpFolder = strServerTmp + @"\Tmp";
                        PackageFiles(ref strMsg, TmpFolder, FileDialogBox.SelectedFileName);
                        if (strMsg.Length != 0)
                        {
                            ShowMessageBox.Show(strMsg);
                        }
                        else
                        {
                            // On success the caller shows the stored backup success text.
                            strMsg = strReturnMessage;
                        }
                        Tools.Disk.Dir.CheckAndRemove(strServerTmp + "\\Tmp"); //clear after zipping
                    }
                }
                else
                {
                    // A local-only backup zips only when no earlier step left a message.
                    if (strMsg.Length == 0)
                    {
                        String TmpFolder = "";
                        TmpFolder = strServerTmp + @"\Tmp";
                        PackageFiles(ref strMsg, TmpFolder, FileDialogBox.SelectedFileName);
                        if (strMsg.Length == 0)
                        {
                            strMsg = ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess");
                        }
                        Tools.Disk.Dir.CheckAndRemove(strServerTmp + "\\Tmp"); //clear after zipping
                    }
                    Tools.Disk.Dir.CheckAndRemove(strServerTmp + @"\Tmp"); //clear
                }
            }
            return true;
        }
        /// <summary>
        /// Remote system data restore for default path
        /// </summary>
        /// <param name="FileSendWindow"></param>
        /// <param name="bServerReset"></param>
        /// <param name="strErrMsg"></param>
        /// <returns></returns>
        private bool RemoteSysDataInstall(Scr_TCPFileSend FileSendWindow, ref bool bServerReset, ref string strErrMsg)
        {
            // Restores an unpacked package in strServerTmp\Tmp to the server, splitting items
            // three ways. Macro files are sent directly and installed with MM_MACRO, registry.dat
            // goes into a separate package installed at once, and the rest go into one package
            // made the auto-run target by PrepareCncInstallPackage.
            List<TFileTransferParameter> FilesInfo = new List<TFileTransferParameter>();

            bool[] SelectedItemList = Scr_SelectItem.GetSelectItemList();
            string TmpFolder = "";
            string ErrMsgStart = "(";
            string SelectItemChk = "";
            string SelectItemOthers = "";
            bool bReboot = false;
            // BackupInstallAction calls this only from its TCP branch, so TmpFolder is
            // strServerTmp here.
            if (OcApiTCP.IsTCPMode())
                TmpFolder = strServerTmp;

            if (SelectedItemList != null)
            {
                TStoppedPara StopInfo = new TStoppedPara();
                StopInfo.Method = OcApiTCP.TModifyMethods.MM_NULL;
                string Dir;

                // The NoCover pair list feeds the package sent and installed through
                // SoftForceInstall_Stopped. The Cover pair list feeds the package built by
                // PrepareCncInstallPackage.
                List<String> PackingFiles_NoCover = new List<string>();
                List<String> DisplayFiles_NoCover = new List<string>();
                List<String> PackingFiles_Cover = new List<string>();
                List<String> DisplayFiles_Cover = new List<string>();

                for (int i = 0; i < SelectedItemList.Length; i++)
                {
                    List<String> CopyFile = new List<string>();
                    if (i == 2 && SelectedItemList[i])   // Ladder
                    {//Rule1.Remote:Decompression + Replace cnc.lad+Replace AlarmPLC_com.xml
                        if (!PackageLadderForInstall(TmpFolder + @"\Tmp", ref strErrMsg, ref bServerReset, ref PackingFiles_Cover, ref DisplayFiles_Cover))
                        {
                            return false;//Decompress and Verification
                        }
                        // Each item that adds files appends its localised name and a comma to
                        // SelectItemOthers. The failure text later uses that list.
                        SelectItemOthers += ResMap.Lookup("MMI::Common::PLC") + ",";
                        continue;
                    }
                    else if (i == 3 && SelectedItemList[i])  //Parameter
                    {
                        //rule2.Remote:Decompression + Replace param.dat（Path is not same!）
                        if (!PackageParamForInstall(TmpFolder + @"\Tmp", ref strErrMsg, ref bServerReset, ref PackingFiles_Cover, ref DisplayFiles_Cover))
                        {
                            return false;//Decompress and Verification
                        }
                        SelectItemOthers += ResMap.Lookup("MMI::Common::Parameter") + ",";
                        continue;
                    }
                    else if (i == 4 && SelectedItemList[i])  //ParameterExt
                    {
                        if (!PackageParamExForInstall(TmpFolder + @"\Tmp", ref strErrMsg, ref bServerReset, ref PackingFiles_Cover, ref DisplayFiles_Cover))
                        {
                            return false;
                        }
                        SelectItemOthers = SelectItemOthers + ResMap.Lookup("MMI::Common::ParameterExt") + ",";
                        continue;
                    }
                    else if (i == 5 && SelectedItemList[i])  //Macro
                    {
                        if (Directory.Exists(TmpFolder + @"\Tmp\Macro"))
                        {
                            DirectoryInfo BakMacroPath = new DirectoryInfo(TmpFolder + @"\Tmp\Macro");
                            FileInfo[] FilesArray = BakMacroPath.GetFiles("*");
                            if (FilesArray.Length > 0)
                            {
                                for (int k = 0; k < FilesArray.Length; k++)
                                {
                                    FileInfo m_File = FilesArray[k];
                                    TFileTransferParameter transferParameter = new TFileTransferParameter();
                                    transferParameter.LocalFileName = TmpFolder + "\\Tmp\\Macro" + "\\" + m_File.Name;
                                    transferParameter.DestFileName = @"Tmp\Macro" + "\\" + m_File.Name;
                                    FilesInfo.Add(transferParameter);
                                }
                            }
                        }
                        if (Directory.Exists(TmpFolder + @"\Tmp\AlarmMacro"))
                        {
                            DirectoryInfo BakMacroPath = new DirectoryInfo(TmpFolder + @"\Tmp\AlarmMacro");
                            FileInfo[] FilesArray = BakMacroPath.GetFiles("*");
                            if (FilesArray.Length > 0)
                            {
                                for (int k = 0; k < FilesArray.Length; k++)
                                {
                                    FileInfo m_File = FilesArray[k];
                                    TFileTransferParameter transferParameter = new TFileTransferParameter();
                                    transferParameter.LocalFileName = TmpFolder + "\\Tmp\\AlarmMacro" + "\\" + m_File.Name;
                                    transferParameter.DestFileName = @"Tmp\AlarmMacro" + "\\" + m_File.Name;
                                    FilesInfo.Add(transferParameter);
                                }
                            }
                        }
                        SelectItemOthers += ResMap.Lookup("MMI::Common::Macro") + ",";
                        // Macro files are queued for the send window, and MM_MACRO is added to the
                        // method in StopInfo.
                        StopInfo.Method |= OcApiTCP.TModifyMethods.MM_MACRO;
                        continue;
                    }
                    else if (i == 6 && SelectedItemList[i])  //Registry
                    {//Rule3.Remote:Decompression + Replace registry.dat
                        if (!PackageRegistryForInstall(TmpFolder + @"\Tmp", ref strErrMsg, ref bServerReset, ref PackingFiles_NoCover, ref DisplayFiles_NoCover))
                        {
                            return false;//Decompress and Verification
                        }
                        SelectItemOthers += ResMap.Lookup("MMI::Common::Registry") + ",";
                        continue;
                    }
                    else if (i == 7 && SelectedItemList[i])  //OCRes
                    {//讀取package中的OCRes存至PackingFiles&DisplayFiles
                        // OCRes reports its reset need through bReboot, so it leads to the
                        // HMI-only reboot message rather than the one for both sides.
                        if (!LocalOCResInstall(TmpFolder + @"\Tmp", ref strErrMsg, ref bReboot, ref PackingFiles_Cover, ref DisplayFiles_Cover))
                        {
                            return false;
                        }
                        SelectItemOthers += ResMap.Lookup("MMI::Common::OCRes") + ",";
                        continue;
                    }
                    else if (i == 8 && SelectedItemList[i])  //HistoryAlarm
                    {
                        continue;
                    }
                    else if (i == 10 && SelectedItemList[i])    //DriverParam
                    {
                        continue;
                    }
                    else if (i == 11 && SelectedItemList[i])    //Parameter backup
                    {
                        continue;
                    }
                    else if (i == 12 && SelectedItemList[i])    //AuthoData
                    {
                        continue;
                    }
                    else if (i == 13 && SelectedItemList[i])    //SplcParamData
                    {
                        if (!PackageSPLCAParamForInstall(TmpFolder + @"\Tmp", ref strErrMsg, ref bServerReset, ref PackingFiles_Cover, ref DisplayFiles_Cover))
                        {
                            return false;
                        }
                        SelectItemOthers += ResMap.Lookup("MMI::Common::SPLCAData") + ",";
                        continue;
                    }
                    else if (i == 14 && SelectedItemList[i])     //ECAM data
                    {//rule5.Replace ECam.xml
                        if (!PackageECamDataForInstall(TmpFolder + @"\Tmp", ref strErrMsg, ref bServerReset, ref PackingFiles_Cover, ref DisplayFiles_Cover))
                        {
                            return false;
                        }
                        SelectItemOthers += ResMap.Lookup("MMI::Common::ECamData") + ",";
                        continue;
                    }
                }
                // Macro files are sent first. An error already in strErrMsg, or one left by
                // Install_Stopped, stops the restore before any package is built.
                if (FilesInfo.Count > 0)
                {
                    if (strErrMsg.Length == 0)
                    {
                        StopInfo.SuccessMessage = ResMap.Lookup("MMI::Restore::MsgTitle") + ResMap.Lookup("MMI::Setup::InstallSuccess");
                        StopInfo.FailMessage = ResMap.Lookup("MMI::Restore::MsgTitle") + ResMap.Lookup("MMI::Setup::CopyFail");
                        FileSendWindow.StoppedParameter = StopInfo;
                        FileSendWindow.Text = ResMap.Lookup("MMI::Restore::MsgTitle");
                        FileSendWindow.Start(FilesInfo);
                        if (strReturnErrMsg.Length != 0)
                        {
                            strErrMsg = strReturnErrMsg;
                            return false;
                        }
                    }
                    else
                        return false;
                }
                if (PackingFiles_NoCover.Count > 0 && DisplayFiles_NoCover.Count > 0)
                {
                    string szErrMsg = "";
                    // PrepareSoftwareInstallPackage returns the package file name, held in
                    // szErrMsg here, or an empty string on failure. An empty string stops the
                    // restore.
                    if ((szErrMsg = PrepareSoftwareInstallPackage(TmpFolder + @"\Tmp",
                        TmpFolder, ref strErrMsg, ref bServerReset, ref PackingFiles_NoCover, ref DisplayFiles_NoCover)) == "")
                    {
                        return false;//Zip and record to package, escape
                    }
                    //先強制安裝進去.
                    Scr_TCPFileSend FileSendWindow_Software = new Scr_TCPFileSend();
                    FileSendWindow_Software.Stopped += new EventHandler<Scr_Progress<TFileTransferParameter>.StoppedArgs>(SoftForceInstall_Stopped);
                    List<TFileTransferParameter> SoftFilesInfo = new List<TFileTransferParameter>();

                    // The registry package goes out as "Software.<package name>" and is installed
                    // via SoftForceInstall_Stopped. The local package file is deleted afterwards.
                    string FilePath = TmpFolder + "\\" + szErrMsg;
                    TFileTransferParameter SoftPara = new TFileTransferParameter();
                    SoftPara.LocalFileName = FilePath;
                    SoftPara.DestFileName = "Software." + szErrMsg;
                    SoftFilesInfo.Add(SoftPara);

                    TStoppedPara StopInfo_Software = new TStoppedPara();
                    StopInfo_Software.SuccessMessage = ResMap.Lookup("MMI::Setup::Msg_Reboot");
                    StopInfo_Software.FailMessage = ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup");
                    StopInfo_Software.Method = OcApiTCP.TModifyMethods.MM_SOFTWARE;

                    FileSendWindow_Software.StoppedParameter = StopInfo_Software;
                    FileSendWindow_Software.Text = ResMap.Lookup("MMI::Setup::Frm_PSetup");
                    FileSendWindow_Software.Start(SoftFilesInfo);

                    Tools.Disk.File.CheckAndRemove(FilePath);
                    if (strReturnErrMsg.Length != 0)
                    {
                        if (ErrMsgStart.Length > 1)
                        {
                            strErrMsg = strReturnErrMsg + ","
                                + ResMap.Lookup("MMI::Setup::InstallPart") + ","
                                + ErrMsgStart.Remove(ErrMsgStart.Length - 1, 1)
                                + ")" + '\n' + ResMap.Lookup("MMI::Setup::InstallFailManualBoth");
                        }
                        else
                        {
                            strErrMsg = strReturnErrMsg;
                        }
                    }
                }
                // Because of the && order, the Cover package is only built when both lists have
                // entries. Building it sets bReboot on success.
                if (PackingFiles_Cover.Count > 0 && DisplayFiles_Cover.Count > 0 &&
                    !PrepareCncInstallPackage(TmpFolder + @"\Tmp",
                    ref strErrMsg, ref bReboot, ref PackingFiles_Cover, ref DisplayFiles_Cover))
                {
                    if (ErrMsgStart.Length > 1 && SelectItemOthers.Length > 0)
                    {
                        // The failure text lists what was included. With SelectItemOthers "A,B,"
                        // the list part is "A,B", followed by ")" and the manual-install hint.
                        strErrMsg = strReturnErrMsg + ","
                            + ResMap.Lookup("MMI::Setup::InstallPart") + ","
                            + ErrMsgStart + SelectItemOthers.Remove(SelectItemOthers.Length - 1, 1)
                            + ")" + '\n' + ResMap.Lookup("MMI::Setup::InstallFailManualBoth");
                    }
                    else if (ErrMsgStart.Length > 1)
                    {
                        strErrMsg = strReturnErrMsg + ","
                                + ResMap.Lookup("MMI::Setup::InstallPart") + ","
                                + ErrMsgStart.Remove(ErrMsgStart.Length - 1, 1)
                                + ")" + '\n' + ResMap.Lookup("MMI::Setup::InstallFailManualBoth");
                    }
                    else if (SelectItemOthers.Length > 0)
                    {
                        strErrMsg = strReturnErrMsg + ","
                                 + ResMap.Lookup("MMI::Setup::InstallPart") + ","
                                 + SelectItemOthers.Remove(SelectItemOthers.Length - 1, 1)
                                 + ")" + '\n' + ResMap.Lookup("MMI::Setup::InstallFailManualBoth");
                    }
                    else
                    {
                        strErrMsg = strReturnErrMsg;
                    }
                }
                // Result priority: an error text first, then a server reset, then an HMI reboot.
                // Both reboot cases disable the install buttons through WaitReBoot.
                if (strErrMsg.Length != 0)
                {
                    return false;
                }
                else if (bServerReset)
                {
                    strErrMsg = ResMap.Lookup("MMI::Setup::InstallSuccessManualBoth");
                    WaitReBoot();
                    return true;
                }
                else if (bReboot)
                {
                    strErrMsg = ResMap.Lookup("MMI::Setup::InstallSuccessManualHMI");
                    WaitReBoot();
                    return true;
                }
                else
                {
                    strErrMsg = ResMap.Lookup("MMI::Setup::InstallCommonSuccess");
                }
            }
            return true;
        }
        /// <summary>
        /// 等待重開機功能
        /// </summary>
        private void WaitReBoot()
        {
            // Disables four function-key buttons: software install, image install, restore and
            // system-file import. This keeps anything else from being installed before the pending
            // restart; the method does not restart anything itself.
            Calleno.MMICommon.CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.InstallSoftware"].Enabled = false;
            Calleno.MMICommon.CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.InstallImage"].Enabled = false;
            Calleno.MMICommon.CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.RestoreSys"].Enabled = false;
            Calleno.MMICommon.CustomApi.Fbr_FunctionKey.Button["SysFileManager.importSysFile"].Enabled = false;
        }
        private bool LocalSysDataBackup(ref bool bServerReset, ref string strMsg)
        {
            // Copies each selected item into its own folder under Paths.Dir.UserTmp and records
            // "#NAME=size" for every non-empty folder in strSelectedItem. It then zips the whole
            // folder with FileDialogBox.FileComment plus that record as the zip comment, and
            // renames the zip with its check value.
            string fileName = FileDialogBox.SelectedFileName;
            List<String> CopyFile = new List<string>();

            String DesFolderPath = "";
            ulong fSize = 0;

            if (fileName.IndexOf(".") < 0)
                fileName += ".zip";
            else if (Tools.Disk.File.ExtNotEqu(fileName, ".zip"))
            {
                strMsg = ResMap.Lookup("MMI::Common::NotSupportFile");
                return false;
            }

            // The staging folder is recreated empty so only this backup's files are zipped.
            if (!Calleno.MMICommon.Tools.Disk.Dir.CheckAndReCreate(Paths.Dir.UserTmp))
            {
                strMsg = Paths.Dir.User + ResMap.Lookup("MMI::Common::LeakTempMemory");
                return false;
            }
            bool[] SelectedItemList = Scr_SelectItem.GetSelectItemList();

            // Starts with "#" and grows per item. A ladder folder of 2048 and a parameter folder
            // of 512 give "##LADDER=2048#PARAMETER=512".
            string strSelectedItem = "#";
            //將所選的項目至指定文件夾
            for (int i = 0; i < SelectedItemList.Length; i++)
            {
                fSize = 0;
                CopyFile.Clear();
                if (SelectedItemList[i])
                {
                    // The array index is cast to Scr_SelectItem.SelectItem, so array positions
                    // must follow that enum's values.
                    switch ((Scr_SelectItem.SelectItem)i)
                    {
                        case Scr_SelectItem.SelectItem.PLC:
                            // backup .lad, alarmPLC
                            CopyFile = GetBackupPLCFiles();

                            Directory.CreateDirectory(Paths.Dir.UserTmp + @"\Ladder");
                            for (int k = 0; k < CopyFile.Count; k++)
                            {
                                String tempFilePath = CopyFile[k];
                                fSize += Tools.Disk.GetSize(tempFilePath);
                                // Sizes are summed file by file, and the running total is compared
                                // with free space on Paths.Dir.User each time. The first file that
                                // overflows it stops the backup.
                                if (fSize > Calleno.MMICommon.Tools.Disk.GetFreeSpace(Paths.Dir.User))
                                {
                                    strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                    return false;
                                }
                            }
                            // A failed copy reports the missing-device text whatever the cause.
                            if (!FileCopyBox.ListCopyTo(CopyFile, Paths.Dir.UserTmp + @"\Ladder", true, false))
                            {
                                strMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }
                            ulong length;
                            if ((length = Tools.Disk.Dir.GetSize(Paths.Dir.UserTmp + @"\Ladder")) > 0)
                            {
                                strSelectedItem += "#LADDER=" + length;
                            }

                            break;
                        case Scr_SelectItem.SelectItem.PARAMETER:

                            fSize = Tools.Disk.File.GetSize(Paths.Dir.Param + @"\param.dat");
                            if (fSize > Calleno.MMICommon.Tools.Disk.GetFreeSpace(Paths.Dir.User))
                            {
                                strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }

                            CopyFile.Add(Paths.Dir.Param + @"\param.dat");
                            //同ladder的方法Dump暫存路徑
                            Directory.CreateDirectory(Paths.Dir.UserTmp + @"\Parameter");
                            //'文件夹是否复制，如为true则复制时强制覆盖
                            if (!FileCopyBox.ListCopyTo(CopyFile, Paths.Dir.UserTmp + @"\Parameter", true, false))
                            {
                                strMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }
                            // Param.txt is dumped next to param.dat. A dump failure is reported as
                            // low space, replacing the dump's own message.
                            if (!DumpParamToTxtFileEx(Paths.Dir.UserTmp + @"\Parameter\Param.txt", ref strMsg))
                            {
                                strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }

                            if ((length = Tools.Disk.Dir.GetSize(Paths.Dir.UserTmp + @"\Parameter")) > 0)
                            {
                                strSelectedItem += "#PARAMETER=" + length;
                            }
                            break;
                        case Scr_SelectItem.SelectItem.PARAMETEREXT:

                            // Get paramext.pxt
                            CopyFile = GetBackupParamExtFiles();

                            for (int k = 0; k < CopyFile.Count; k++)
                            {
                                String tempFilePath = CopyFile[k];
                                fSize += Tools.Disk.GetSize(tempFilePath);
                                if (fSize > Calleno.MMICommon.Tools.Disk.GetFreeSpace(Paths.Dir.User))
                                {
                                    strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                    return false;
                                }
                            }
                            // UserTmp\ParameterExt already exists because GetBackupParamExtFiles
                            // created it.
                            if (!FileCopyBox.ListCopyTo(CopyFile, Paths.Dir.UserTmp + @"\ParameterExt", true, false))
                            {
                                strMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }
                            if ((length = Tools.Disk.GetSize(Paths.Dir.UserTmp + @"\ParameterExt")) > 0)
                            {
                                strSelectedItem += "#PARAMETEREXT=" + length;
                            }
                            break;
                        case Scr_SelectItem.SelectItem.MACRO:
                            // Macro
                            // 一定要存csl
                            CopyFile = GetBackupMacroAlarmFiles();
                            Directory.CreateDirectory(Paths.Dir.UserTmp + @"\AlarmMacro");
                            // The AlarmMacro files are copied first. The macro directory is then
                            // handed to ListCopyTo with UserTmp as the target, and the recorded
                            // size reads UserTmp\Macro.
                            fSize = Tools.Disk.GetSize(CopyFile);
                            if (fSize > Calleno.MMICommon.Tools.Disk.GetFreeSpace(Paths.Dir.User))
                            {
                                strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }
                            if (!FileCopyBox.ListCopyTo(CopyFile, Paths.Dir.UserTmp + @"\AlarmMacro", true, false))
                            {
                                strMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }
                            CopyFile.Clear();
                            fSize = Tools.Disk.Dir.GetSize(Paths.Dir.Macro);
                            if (fSize > Calleno.MMICommon.Tools.Disk.GetFreeSpace(Paths.Dir.User))
                            {
                                strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }
                            CopyFile.Add(Paths.Dir.Macro);
                            Directory.CreateDirectory(Paths.Dir.UserTmp + @"\Macro");
                            //'文件夹是否复制，如为true则复制时强制覆盖
                            if (!FileCopyBox.ListCopyTo(CopyFile, Paths.Dir.UserTmp, true, false))
                            {
                                strMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }
                            ulong length1 = 0;
                            ulong length2 = 0;
                            if ((length1 = Tools.Disk.Dir.GetSize(Paths.Dir.UserTmp + "\\Macro")) > 0 || (length2 = Tools.Disk.Dir.GetSize(Paths.Dir.UserTmp + "\\AlarmMacro")) > 0)
                            {
                                strSelectedItem += "#MACRO=" + (length1 + length2);
                            }
                            break;
                        case Scr_SelectItem.SelectItem.REGISTRY:
                            // Registry
                            fSize = Tools.Disk.File.GetSize(Paths.Dir.User + @"\Registry.dat");
                            if (fSize > Calleno.MMICommon.Tools.Disk.GetFreeSpace(Paths.Dir.User))
                            {
                                strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }

                            CopyFile.Add(Paths.Dir.User + @"\Registry.dat");
                            Directory.CreateDirectory(Paths.Dir.UserTmp + @"\Registry");
                            //'文件夹是否复制，如为true则复制时强制覆盖
                            if (!FileCopyBox.ListCopyTo(CopyFile, Paths.Dir.UserTmp + @"\Registry", true, false))
                            {
                                strMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }
                            // Disk.txt records the first segment of Paths.Dir.User: for
                            // "\DiskX\User" it holds "DiskX". A restore reads it back into
                            // TargetUserDisk to place registry.dat.
                            StreamWriter w = new StreamWriter(Paths.Dir.UserTmp + @"\Registry\Disk.txt");
                            string temp = Paths.Dir.User;
                            w.WriteLine(temp.Substring(1, temp.IndexOf("\\", 1) - 1));
                            w.Close();
                            if ((length = Tools.Disk.GetSize(Paths.Dir.UserTmp + @"\Registry")) > 0)
                            {
                                strSelectedItem += "#REGISTRY=" + length;
                            }
                            break;
                        case Scr_SelectItem.SelectItem.OCRES:
                            // A failure text from the OCRes copy stays in strMsg. The check after
                            // the loop turns any text there into a failed backup.
                            LocalOCResBackup(Paths.Dir.User, ref strMsg);
                            if ((length = Tools.Disk.Dir.GetSize(Paths.Dir.UserTmp + "\\OCRes")) > 0)
                            {
                                strSelectedItem += "#OCRES=" + length;
                            }
                            break;
                        case Scr_SelectItem.SelectItem.HISTORYALARM:
                            // HistoryAlarm
                            strMsg = DumpHistAlarmText(Paths.Dir.User);
                            if (strMsg.Length == 0)
                                strMsg = DumpPeddingAlarmText(Paths.Dir.User);

                            if ((length = Tools.Disk.GetSize(Paths.Dir.UserTmp + @"\HistoryAlarm")) > 0)
                            {
                                strSelectedItem += "#HISTORYALARM=" + length;
                            }
                            break;
                        case Scr_SelectItem.SelectItem.OPLOG:
                            Directory.CreateDirectory(Paths.Dir.UserTmp + @"\OPLog");
                            if (File.Exists(Paths.Dir.User + "\\OPLog.0"))
                            {
                                //'將緩衝區內的資料寫入檔案
                                Cnc.OPLogFlush();
                                // Buffered log entries are flushed first. OPLog.2 down to OPLog.0
                                // are then copied when present, each with up to three tries 50 ms
                                // apart. A file that still fails ends the backup, naming its path.
                                for (int j = 2; j >= 0; j--)
                                {
                                    string DumpPath = "\\OPLog." + j;
                                    if (File.Exists(Paths.Dir.User + DumpPath))
                                    {
                                        bool bFileCopyDone = false;//copy done
                                        int cyl_retry = 0;
                                        do
                                        {
                                            try
                                            {
                                                fSize = Tools.Disk.GetSize(Paths.Dir.User + DumpPath);
                                                if (fSize > Calleno.MMICommon.Tools.Disk.GetFreeSpace(Paths.Dir.User))
                                                {
                                                    strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                                    return false;
                                                }
                                                Tools.Disk.File.SafeCopy(Paths.Dir.User + DumpPath, Paths.Dir.UserTmp + @"\OPLog\" + DumpPath);
                                                bFileCopyDone = true;
                                            }
                                            catch
                                            {
                                                cyl_retry++;
                                                Thread.Sleep(50);
                                            }
                                        } while ((bFileCopyDone == false) && (cyl_retry < 3));
                                        if (bFileCopyDone == false)
                                        {
                                            strMsg = ResMap.Lookup("MMI::OPLog::ExportFail") + ": " + Paths.Dir.User + DumpPath;
                                            return false;
                                        }
                                    }
                                }
                            }
                            if ((length = Tools.Disk.GetSize(Paths.Dir.UserTmp + "\\OPLog")) > 0)
                            {
                                strSelectedItem += "#OPLOG=" + length;
                            }
                            break;
                        case Scr_SelectItem.SelectItem.DRIVERPARAM:
                            //'創建專門的temp
                            Directory.CreateDirectory(Paths.Dir.UserTmp + @"\DriverParameter");
                            //driver param
                            List<string> BackupDriver = Scr_SerialTunning.BackupTunningParam(Paths.Dir.UserTmp + @"\DriverParameter", ref strMsg);
                            // A null list from BackupTunningParam ends the backup.
                            if (BackupDriver == null)
                            {
                                return false;
                            }
                            ulong segmentSize = 0;
                            for (int j = 0; j < BackupDriver.Count; j++)
                            {
                                segmentSize = Calleno.MMICommon.Tools.Disk.GetSize(BackupDriver[j]);
                                fSize += segmentSize;
                            }
                            if (fSize > 0)
                            {
                                strSelectedItem += "#DRIVERPARAMETER=" + fSize;
                            }

                            String strCNCSysInfoPath = Paths.Dir.UserTmp + @"\SystemInfoTxt";
                            Tools.Disk.Dir.CheckAndCreate(strCNCSysInfoPath);
                            // Servo information is refreshed before its configuration text is
                            // written to SystemInfoTxt.
                            SerialServoInfo.Refresh();
                            SerialServoInfo.CreateConfigTxtFile(strCNCSysInfoPath);
                            break;
                        case Scr_SelectItem.SelectItem.DATALOG:
                            CopyFile = GetBackupDataLogFiles();
                            for (int k = 0; k < CopyFile.Count; k++)
                            {
                                String tempFilePath = CopyFile[k];
                                fSize += Tools.Disk.GetSize(tempFilePath);
                                if (fSize > Calleno.MMICommon.Tools.Disk.GetFreeSpace(Paths.Dir.User))
                                {
                                    strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                    return false;
                                }
                            }
                            if (!FileCopyBox.ListCopyTo(CopyFile, Paths.Dir.UserTmp + @"\DataLog", true, false))
                            {
                                strMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }
                            if ((length = Tools.Disk.GetSize(Paths.Dir.UserTmp + @"\DataLog")) > 0)
                            {
                                strSelectedItem += "#DATALOG=" + length;
                            }
                            break;
                        case Scr_SelectItem.SelectItem.AUTHODATA:
                            // Autho Data
                            String AuthoFile = GetAuthoDataFile();
                            if (AuthoFile.Length > 0)
                            {
                                fSize += Tools.Disk.GetSize(AuthoFile);
                                if (fSize > Calleno.MMICommon.Tools.Disk.GetFreeSpace(Paths.Dir.User))
                                {
                                    strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                    return false;
                                }
                                CopyFile.Add(AuthoFile);
                                //'文件夹是否复制，如为true则复制时强制覆盖
                                if (!FileCopyBox.ListCopyTo(CopyFile, Paths.Dir.UserTmp + @"\AuthoData", true, true))
                                {
                                    strMsg = MMIApi.ExternalDeviceNotExist();
                                    return false;
                                }
                                if ((length = Tools.Disk.GetSize(Paths.Dir.UserTmp + @"\AuthoData")) > 0)
                                {
                                    strSelectedItem += "#AUTHODATA=" + length;
                                }
                            }
                            break;
                        case Scr_SelectItem.SelectItem.SPLCADATA:
                            fSize = Tools.Disk.File.GetSize(Paths.Dir.Param + @"\SerialParam.dat");
                            if (fSize > Calleno.MMICommon.Tools.Disk.GetFreeSpace(Paths.Dir.Param))
                            {
                                strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }

                            CopyFile.Add(Paths.Dir.Param + @"\SerialParam.dat");
                            //同ladder的方法Dump暫存路徑
                            Directory.CreateDirectory(Paths.Dir.UserTmp + @"\SPLCAData");
                            //'文件夹是否复制，如为true则复制时强制覆盖
                            if (!FileCopyBox.ListCopyTo(CopyFile, Paths.Dir.UserTmp + @"\SPLCAData", true, false))
                            {
                                strMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }
                            if ((length = Tools.Disk.GetSize(Paths.Dir.UserTmp + @"\SPLCAData")) > 0)
                            {
                                strSelectedItem += "#SPLCADATA=" + length;
                            }
                            break;
                        case Scr_SelectItem.SelectItem.ECAMDATA:
                            fSize = Tools.Disk.File.GetSize(Paths.Dir.Param + @"\ECam.xml");
                            if (fSize > Calleno.MMICommon.Tools.Disk.GetFreeSpace(Paths.Dir.Param))
                            {
                                strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }

                            CopyFile.Add(Paths.Dir.Param + @"\ECam.xml");
                            //同ladder的方法Dump暫存路徑
                            Directory.CreateDirectory(Paths.Dir.UserTmp + @"\ECamData");
                            //'文件夹是否复制，如为true则复制时强制覆盖
                            if (!FileCopyBox.ListCopyTo(CopyFile, Paths.Dir.UserTmp + @"\ECamData", true, false))
                            {
                                strMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }
                            if ((length = Tools.Disk.GetSize(Paths.Dir.UserTmp + @"\ECamData")) > 0)
                            {
                                strSelectedItem += "#ECAMDATA=" + length;
                            }
                            break;
                        case Scr_SelectItem.SelectItem.OBMETEC:
                            SB.LocalBackup(ref strMsg);
                            if (strMsg.Length != 0)
                                return false;
                            // The DoAbout button turns orange when SB.bCanRestoreInternalDisk is
                            // false or the client and kernel versions differ. Otherwise it gets
                            // the default control colour.
                            if (SB.bCanRestoreInternalDisk == false || Ver.Client() != Ver.Kernel())
                            {
                                Calleno.MMICommon.CustomApi.Fbr_FunctionKey.Button["DoAbout"].BackColor = Color.Orange;
                            }
                            else
                            {
                                Calleno.MMICommon.CustomApi.Fbr_FunctionKey.Button["DoAbout"].BackColor = SystemColors.Control;
                            }
                            // The OBMETEC item returns straight away, so no zip is built
                            // and items later in the list are not processed in this pass.
                            return true;
                    }
                }
            }
            // Any message left by an item step ends the backup before zipping.
            if (strMsg.Length != 0)
            {
                return false;
            }
            List<string> tmpFilePaths = new List<string>();
            Tools.Disk.GetAllSubFiles(tmpFilePaths, Paths.Dir.UserTmp);
            //Get CNC version
            String strVersionFileFolder = Paths.Dir.UserTmp + @"\SystemInfoTxt";
            Tools.Disk.Dir.CheckAndCreate(strVersionFileFolder);
            // A system information text file is added. An empty returned path leaves it out.
            String strVersionFilePath = Calleno.MMICommon.Tools.SystemInfo.CreateConfigTxtFile(strVersionFileFolder);
            if (strVersionFilePath.Length > 0)
            {
                tmpFilePaths.Add(strVersionFilePath);
            }
            string[] FilesMessage = tmpFilePaths.ToArray();
            string[] DispFileMassage = new string[FilesMessage.Length];
            //path parse
            for (int i = 0; i < DispFileMassage.Length; i++)
            {
                // Names in the zip are relative to the first "Tmp" in the path.
                // "\X\Tmp\Ladder\cnc.lad" gives "Ladder\cnc.lad", because +4 skips "Tmp\".
                DispFileMassage[i] = FilesMessage[i].Substring(FilesMessage[i].IndexOf(@"Tmp") + 4);
            }
            //Zip Files include AuthoData if There are already Authorized
            String KeyString = "";
            DesFolderPath = FileDialogBox.SelectedDirPath + "\\" + fileName;
            if (File.Exists(DesFolderPath))
            {
                bool TmpRet = Tools.Disk.File.GetCRC(DesFolderPath, ref KeyString);
                if (TmpRet == false)
                {
                    strMsg = ResMap.Lookup("MMI::Common::CalCRCFail");
                    return false;
                }
            }
            //開始Package
            ZipBox uZip = new ZipBox();
            string sResult = "";
            uZip.PutContext(ResMap.Lookup("MMI::Zip") + DesFolderPath);
            // The zip comment is the user's comment followed by the item record, such as
            // "note##LADDER=2048".
            if ((sResult = uZip.Compress(FilesMessage, DispFileMassage, DesFolderPath, 5, FileDialogBox.FileComment + strSelectedItem)).Length != 0)
            {
                strMsg = sResult;
                return false;
            }
            // Rename file content with CRC
            string KeyString1 = "";
            if (File.Exists(DesFolderPath))
            {
                bool TmpRet = Tools.Disk.File.GetCRC(DesFolderPath, ref KeyString1);
                if (TmpRet == false)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Common::CalCRCFail"));
                    return false;
                }
            }
            // The check value of the finished zip replaces "CRC" in the base name, so "Backup_CRC"
            // becomes "Backup_<value>.zip". A file already having that name is deleted first.
            string tmpFileName = Tools.Disk.File.Name(DesFolderPath);
            tmpFileName = tmpFileName.Replace("CRC", KeyString1);
            String NewZipFilePath = FileDialogBox.SelectedDirPath + "\\" + tmpFileName + ".zip";
            Tools.Disk.File.CheckAndRemove(NewZipFilePath);
            Tools.Disk.File.CheckAndMove(DesFolderPath, NewZipFilePath);
            return true;
        }
        private bool LocalSysDataInstall(ref bool bServerReset, ref string strErrMsg)
        {
            // Restores from the unpacked package in Paths.Dir.UserTmp. For each selected item a
            // helper adds source and target pairs, macros are moved into place, and driver
            // parameters are restored through Scr_SerialTunning. The pairs are then packed into
            // one package for the next start; any failure sets bServerReset false and returns
            // false.
            bool[] SelectedItemList = Scr_SelectItem.GetSelectItemList();
            List<String> PackingFiles = new List<String>();
            List<String> DisplayFiles = new List<String>();
            FileStream file;
            // StartInstall.txt marks a restore in progress. It is deleted only after every item
            // was handled without error.
            if (!File.Exists(Paths.Dir.UserTmp + @"\StartInstall.txt"))
            {
                file = File.Open(Paths.Dir.UserTmp + @"\StartInstall.txt", FileMode.Create);
                file.Close();
            }
            string ErrMsgStart = "(";
            for (int i = 0; i < SelectedItemList.Length; i++)
            {
                List<String> CopyFile = new List<string>();
                if (i == 2 && SelectedItemList[i])   // Ladder
                {//Local:Package "cnc.lad"+"AlarmPLC_xxx.xml" in PackingFiles
                    if (!PackageLadderForInstall(Paths.Dir.UserTmp, ref strErrMsg, ref bServerReset, ref PackingFiles, ref DisplayFiles))
                    {
                        bServerReset = false;
                        return false;
                    }
                }
                else if (i == 3 && SelectedItemList[i])  //Parameter
                {//Rule2:Get version number+Warning!If error，need to edit path of param
                    //param.dat=>PackingFiles
                     if (!PackageParamForInstall(Paths.Dir.UserTmp, ref strErrMsg, ref bServerReset, ref PackingFiles, ref DisplayFiles))
                    {
                        strErrMsg = strErrMsg + "," + ResMap.Lookup("MMI::Setup::InstallPart") + ErrMsgStart.Remove(ErrMsgStart.Length - 1, 1) + ")";
                        bServerReset = false;
                        return false;
                    }
                    // Read here so the Registry step, index 6 and so later than Parameter at 3,
                    // uses the disk recorded at backup time.
                    if (File.Exists(Paths.Dir.UserTmp + @"\Registry\Disk.txt"))
                    {//Get disk info of Registry
                        StreamReader sr = new StreamReader(Paths.Dir.UserTmp + @"\Registry\Disk.txt");
                        TargetUserDisk = sr.ReadLine();
                        sr.Close();
                    }
                }
                else if (i == 4 && SelectedItemList[i])  //ParameterExt
                {
                    if (!PackageParamExForInstall(Paths.Dir.UserTmp, ref strErrMsg, ref bServerReset, ref PackingFiles, ref DisplayFiles))
                    {
                        strErrMsg = strErrMsg + "," + ResMap.Lookup("MMI::Setup::InstallPart") + ErrMsgStart.Remove(ErrMsgStart.Length - 1, 1) + ")";
                        bServerReset = false;
                        return false;
                    }
                }
                else if (i == 5 && SelectedItemList[i])  //Macro
                {
                    if (Directory.Exists(Paths.Dir.UserTmp + @"\Macro"))
                    {//存回巨集目錄
                        // bRemove true moves the macros out of the staging folder.
                        if (!BackupInstallAction(EAction.Install, "Macro", Paths.Dir.UserTmp + @"\Macro",
                            ref bServerReset, ref strErrMsg, null, true, true))
                        {
                            strErrMsg = strErrMsg + "," + ResMap.Lookup("MMI::Setup::InstallPart") + ErrMsgStart.Remove(ErrMsgStart.Length - 1, 1) + ")";
                            bServerReset = false;
                            return false;
                        }
                    }
                    if (!PackageAlarmMacroForInstall(Paths.Dir.UserTmp, ref strErrMsg, ref bServerReset, ref PackingFiles, ref DisplayFiles))
                    {
                        strErrMsg = strErrMsg + "," + ResMap.Lookup("MMI::Setup::InstallPart") + ErrMsgStart.Remove(ErrMsgStart.Length - 1, 1) + ")";
                        bServerReset = false;
                        return false;
                    }
                    // Only macros are recorded as already done, because they are written in place
                    // at once. A later failure then ends its message with the InstallPart text and
                    // "(<macro name>)".
                    ErrMsgStart += ResMap.Lookup("MMI::Common::Macro") + ",";
                }
                else if (i == 6 && SelectedItemList[i])  //Registry
                {//Rule3:Get disk info from param＊Therefore it must be done after import param
                    if (!PackageRegistryForInstall(Paths.Dir.UserTmp, ref strErrMsg, ref bServerReset, ref PackingFiles, ref DisplayFiles))
                    {
                        strErrMsg = strErrMsg + "," + ResMap.Lookup("MMI::Setup::InstallPart") + ErrMsgStart.Remove(ErrMsgStart.Length - 1, 1) + ")";
                        bServerReset = false;
                        return false;
                    }
                }
                else if (i == 7 && SelectedItemList[i])  //OCRes
                {//Tmp\OCRes資料夾內的檔案存至PackingFiles&DisplayFiles
                    if (!LocalOCResInstall(Paths.Dir.UserTmp, ref strErrMsg, ref bServerReset,
                        ref PackingFiles, ref DisplayFiles))
                    {
                        strErrMsg = strErrMsg + "," + ResMap.Lookup("MMI::Setup::InstallPart") + ErrMsgStart.Remove(ErrMsgStart.Length - 1, 1) + ")";
                        bServerReset = false;
                        return false;
                    }
                }
                else if (i == 10 && SelectedItemList[i])    //DriverParam
                {
                    // Driver parameters are restored directly from UserTmp\DriverParameter instead
                    // of being packed.
                    if (!Scr_SerialTunning.RestoreTunningParam(string.Format("{0}\\DriverParameter", Paths.Dir.UserTmp), ref strErrMsg))
                    {
                        strErrMsg = strErrMsg + "," + ResMap.Lookup("MMI::Setup::InstallPart") + ErrMsgStart.Remove(ErrMsgStart.Length - 1, 1) + ")";
                        bServerReset = false;
                        return false;
                    }
                }
                else if (i == 12 && SelectedItemList[i])    //AuthoData
                {
                    if (!PrepareAuthoFileForPackage(Paths.Dir.UserTmp, ref strErrMsg, ref bServerReset, ref PackingFiles, ref DisplayFiles))
                    {
                        strErrMsg = strErrMsg + "," + ResMap.Lookup("MMI::Setup::InstallPart") + ErrMsgStart.Remove(ErrMsgStart.Length - 1, 1) + ")";
                        bServerReset = false;
                        return false;
                    }
                }
                else if (i == 13 && SelectedItemList[i])    //SplcParamData
                {
                    if (!PackageSPLCAParamForInstall(Paths.Dir.UserTmp, ref strErrMsg, ref bServerReset, ref PackingFiles, ref DisplayFiles))
                    {
                        strErrMsg = strErrMsg + "," + ResMap.Lookup("MMI::Setup::InstallPart") + ErrMsgStart.Remove(ErrMsgStart.Length - 1, 1) + ")";
                        bServerReset = false;
                        return false;
                    }
                }
                else if (i == 14 && SelectedItemList[i])     //ECAM data
                {//rule5:Replace ECam.xml by param.dat
                    if (!PackageECamDataForInstall(Paths.Dir.UserTmp, ref strErrMsg, ref bServerReset, ref PackingFiles, ref DisplayFiles))
                    {
                        strErrMsg = strErrMsg + "," + ResMap.Lookup("MMI::Setup::InstallPart") + ErrMsgStart.Remove(ErrMsgStart.Length - 1, 1) + ")";
                        bServerReset = false;
                        return false;
                    }
                }
                else
                {
                    continue;
                }
                CopyFile.Clear();
            }
            Tools.Disk.File.CheckAndRemove(Paths.Dir.UserTmp + @"\StartInstall.txt");
            // The configuration file is written in UserTmp and the package in \DiskC, which then
            // becomes the auto-run target.
            if (PackingFiles.Count > 0 && DisplayFiles.Count > 0)
            {
                if (!PrepareCncInstallPackage(Paths.Dir.UserTmp, ref strErrMsg,
                    ref bServerReset, ref PackingFiles, ref DisplayFiles))
                {
                    strErrMsg = strErrMsg + "," + ResMap.Lookup("MMI::Setup::InstallPart")
                            + ErrMsgStart.Remove(ErrMsgStart.Length - 1, 1) + ")";
                    bServerReset = false;
                    return false;
                }
            }
            return true;
        }
        private string DumpHistAlarmText(string DestFolder)
        {
            // Writes one formatted line per history alarm to
            // DestFolder\Tmp\HistoryAlarm\Histalm.txt. It returns an empty string, or an error
            // text when the text is larger than DestFolder's free space. A null history gives an
            // empty file.
            TAlarmInfo[] CNCHistAlarmList = null;

            CNCHistAlarmList = Cnc.Alarm.GetHistory();

            Directory.CreateDirectory(DestFolder + "\\Tmp\\HistoryAlarm");

            String strMsg = "";
            MemoryStream mem = new MemoryStream();

            using (StreamWriter HistAlarmFile = new StreamWriter(mem))
            {
                if (CNCHistAlarmList != null)
                {
                    for (int i = 0; i < CNCHistAlarmList.Length; i++)
                    {
                        HistAlarmFile.WriteLine(MMIApi.AlarmInfo(true, CNCHistAlarmList[i]));
                    }
                }
                // Nothing is written to disk when the text would not fit.
                if (Convert.ToUInt64(mem.Length) > Calleno.MMICommon.Tools.Disk.GetFreeSpace(DestFolder))
                {
                    strMsg = DestFolder + "\\Tmp\\HistoryAlarm " + ResMap.Lookup("MMI::Common::LeakMemory");
                    HistAlarmFile.Flush();
                    HistAlarmFile.Close();
                    mem.Close();
                    return strMsg;
                }
                HistAlarmFile.Flush();
                FileStream outfile = File.Open(DestFolder + "\\Tmp\\HistoryAlarm\\Histalm.txt", FileMode.OpenOrCreate);
                mem.WriteTo(outfile);
                outfile.Close();

                HistAlarmFile.Close();
                mem.Close();
            }
            return strMsg;
        }
        private string DumpPeddingAlarmText(string DestFolder)
        {
            // Same as DumpHistAlarmText but for pending alarms, into Actalm.txt in the same
            // folder, so both files form one backup item.
            TAlarmInfo[] CNCCurrentAlarmList = null;

            CNCCurrentAlarmList = Cnc.Alarm.GetPending();

            Directory.CreateDirectory(DestFolder + "\\Tmp\\HistoryAlarm");

            String strMsg = "";
            MemoryStream mem = new MemoryStream();

            using (StreamWriter HistAlarmFile = new StreamWriter(mem))
            {
                if (CNCCurrentAlarmList != null)
                {
                    for (int i = 0; i < CNCCurrentAlarmList.Length; i++)
                    {
                        HistAlarmFile.WriteLine(MMIApi.AlarmInfo(true, CNCCurrentAlarmList[i]));
                    }
                }
                if (Convert.ToUInt64(mem.Length) > Calleno.MMICommon.Tools.Disk.GetFreeSpace(DestFolder))
                {
                    strMsg = DestFolder + "\\Tmp\\HistoryAlarm " + ResMap.Lookup("MMI::Common::LeakMemory");
                    HistAlarmFile.Flush();
                    HistAlarmFile.Close();
                    mem.Close();
                    return strMsg;
                }
                HistAlarmFile.Flush();
                FileStream outfile = File.Open(DestFolder + "\\Tmp\\HistoryAlarm\\Actalm.txt", FileMode.OpenOrCreate);
                mem.WriteTo(outfile);
                outfile.Close();

                HistAlarmFile.Close();
                mem.Close();
            }
            return strMsg;
        }
        private bool LocalOCResBackup(String DesPath, ref string strMsg)
        {
            // Copies the whole Paths.Res.Maker.Root tree into DesPath\Tmp once it fits in
            // DesPath's free space. It then deletes from the copy the four per-language string
            // files that other items back up separately. A missing root directory fails with a
            // message.
            ulong fSize = 0;
            //取得CNC寫入註冊表的OCRes位置
            String RootDir = Paths.Res.Maker.Root;
            List<String> CopyFile = new List<string>();

            Tools.Disk.Dir.CheckAndCreate(DesPath + "\\Tmp\\OCRes");
            if (Directory.Exists(RootDir))
            {
                //檢查備份檔案大小
                fSize = Tools.Disk.Dir.GetSize(RootDir);
                if (fSize > Calleno.MMICommon.Tools.Disk.GetFreeSpace(DesPath))
                {
                    strMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                    return false;
                }
                CopyFile.Add(RootDir);
                //複製檔案
                if (!FileCopyBox.ListCopyTo(CopyFile, DesPath + @"\Tmp", true, false))
                {
                    strMsg = MMIApi.ExternalDeviceNotExist();
                    return false;
                }
                // 比對現有的Plc與原廠Plc, 去除相同的Plc檔案.
                DirectoryInfo m_PlcDir = new DirectoryInfo(RootDir);
                DirectoryInfo[] DirArray = m_PlcDir.GetDirectories();
                string[] FileTypeArray = { "AlarmPLC", "AlarmMacro", "ParamExt", "ParamExt_RBit" };
                for (int i = 0; i < DirArray.Length; i++)
                {
                    DirectoryInfo DirInfo = DirArray[i];
                    String strDirName = DirInfo.Name;
                    String strDirNameString = DirInfo.Name;
                    if (Calleno.MMICommon.Tools.Str.Equ(strDirName, "common"))
                    {
                        strDirNameString = "COM";
                    }
                    String PLCDir = DesPath + "\\Tmp\\OCRes\\" + strDirName + "\\String\\";
                    String fileSuffix = "_" + strDirNameString + ".xml";
                    // For a folder "Common" the suffix is "_COM.xml". AlarmPLC_COM.xml,
                    // AlarmMacro_COM.xml, ParamExt_COM.xml and ParamExt_RBit_COM.xml are then
                    // removed under Tmp\OCRes\Common\String.
                    for (int k = 0; k < FileTypeArray.Length; k++)
                    {
                        String CheckFile = FileTypeArray[k];
                        Tools.Disk.File.CheckAndRemove(PLCDir + CheckFile + fileSuffix);
                    }
                }
            }
            else
            {
                strMsg = RootDir + " " + ResMap.Lookup("MMI::Setup::DirNotExistent");
                return false;
            }


            return true;
        }
        private bool LocalOCResInstall(string SrcPath, ref string strMsg, ref bool bReset,
            ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // Maps every file under SrcPath\OCRes to RootDir, with its leading backslash removed,
            // plus the file's path from "OCRes". "...\Tmp\OCRes\Common\String\a.xml" becomes
            // "<RootDir>\OCRes\Common\String\a.xml". Plugin files are added afterwards, and bReset
            // is set whatever that step returned.
            string RootDir = Paths.Res.RootDir;

            List<string> FilePaths = new List<string>();
            Tools.Disk.GetAllSubFiles(FilePaths, SrcPath + "\\OCRes");
            if (RootDir.Length != 0)
            {
                //生成指令
                RemoveHeadSlash(ref RootDir);
                for (int i = 0; i < FilePaths.Count; i++)
                {
                    string FilePath = FilePaths[i];
                    // The list comes from the directory, so this catches files that disappear
                    // between listing and packing.
                    if (!File.Exists(FilePath))
                    {
                        strMsg = FilePath + " " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
                        return false;
                    }
                    PackingFiles.Add(FilePath);
                    DisplayFiles.Add(RootDir + "\\" + FilePath.Substring(FilePath.IndexOf("OCRes")));
                }
                LocalPluginInstall(SrcPath, ref strMsg, ref bReset, ref PackingFiles, ref DisplayFiles);
                bReset = true;
            }
            else
            {
                strMsg = SrcPath + "\\OCRes " + ResMap.Lookup("MMI::Setup::NotFindRegStr");
                return false;
            }
            return true;
        }
        private bool LocalPluginInstall(string SrcPath, ref string strMsg, ref bool bReset,
            ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // Maps files from SrcPath\Plugin into Maker.Root\Common\Plugin: Plugin.config to its
            // config folder, every other file to Dll. It returns false without a message when
            // there is no Plugin folder.
            string RootDir = Paths.Res.Maker.Root;
            if (Directory.Exists(SrcPath + "\\Plugin"))
            {
                if (RootDir.Length != 0)
                {
                    //生成指令
                    RemoveHeadSlash(ref RootDir);
                    string Outpath = RootDir + "\\Common\\Plugin";
                    DirectoryInfo m_Dir = new DirectoryInfo(SrcPath + "\\Plugin");
                    FileInfo[] FileArray = m_Dir.GetFiles("*");
                    for (int i = 0; i < FileArray.Length; i++)
                    {
                        FileInfo m_File = FileArray[i];
                        if (m_File.Name != "Plugin.config")
                        {
                            PackingFiles.Add(SrcPath + "\\Plugin\\" + m_File.Name);
                            DisplayFiles.Add(Outpath + "\\Dll\\" + m_File.Name);
                        }
                        else
                        {
                            PackingFiles.Add(SrcPath + "\\Plugin\\Plugin.config");
                            DisplayFiles.Add(Outpath + "\\config\\Plugin.config");
                        }
                    }
                    bReset = true;
                    return true;
                }
                else
                {
                    strMsg = "\\System " + ResMap.Lookup("MMI::Common::NotFindRegStr");
                }
            }
            return false;
        }
        private bool PackageLadderForInstall(string SrcPath, ref string strMsg, ref bool bReset,
            ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // Requires Ladder\cnc.lad in SrcPath and non-empty Sys and root paths. cnc.lad goes to
            // <Sys>\Ladder\cnc.lad. For each language folder under <RootDir>\OCRes, a matching
            // AlarmPLC_<name>.xml in the Ladder folder goes to that folder's String directory,
            // with Common using the suffix COM.
            string RootDir = Paths.Res.RootDir;
            string SysStr = Paths.CncDir.Sys;
            if (File.Exists(SrcPath + "\\Ladder\\cnc.lad"))
            {
                if (SysStr.Length != 0 && RootDir.Length != 0)
                {
                    //生成指令
                    RemoveHeadSlash(ref SysStr);
                    RemoveHeadSlash(ref RootDir);
                    string PLCPath = RootDir + "\\OCRes";

                    PackingFiles.Add(SrcPath + "\\Ladder\\cnc.lad");
                    DisplayFiles.Add(SysStr + "\\" + "Ladder\\cnc.lad");

                    DirectoryInfo m_PLCDir = new DirectoryInfo(RootDir + "\\OCRes");
                    DirectoryInfo[] DirArray = m_PLCDir.GetDirectories();
                    for (int i = 0; i < DirArray.Length; i++)
                    {
                        string strDirName = DirArray[i].Name;
                        if (Calleno.MMICommon.Tools.Str.Equ(strDirName, "common"))
                        {
                            strDirName = "COM";
                        }
                        string PLCFilePath = SrcPath + "\\Ladder\\" + "AlarmPLC_" + strDirName + ".xml";
                        if (File.Exists(PLCFilePath))
                        {
                            PackingFiles.Add(PLCFilePath);
                            DisplayFiles.Add(PLCPath + "\\" + DirArray[i].Name + "\\String\\" + "AlarmPLC_" + strDirName + ".xml");
                        }
                    }
                    bReset = true;
                    return true;
                }
                else
                {
                    strMsg = "\\System " + ResMap.Lookup("MMI::Common::NotFindRegStr");
                }
            }
            else
            {
                strMsg = SrcPath + "\\Ladder\\cnc.lad " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
            }
            return false;
        }
        private bool PackageAlarmMacroForInstall(string SrcPath, ref string strMsg, ref bool bReset,
            ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // Without an AlarmMacro folder this returns true with nothing added. The suffix is
            // compared exactly with "COM": AlarmMacro_COM.xml goes to OCRes\Common\String, and
            // AlarmMacro_Mill.xml to OCRes\Mill\String. Files without the prefix are skipped.
            if (Directory.Exists(SrcPath + "\\AlarmMacro"))
            {
                string RootDir = Paths.Res.RootDir;
                List<string> FilePaths = new List<string>();
                Tools.Disk.GetAllSubFiles(FilePaths, SrcPath + "\\AlarmMacro");
                for (int i = 0; i < FilePaths.Count; i++)
                {
                    string FilePath = FilePaths[i];
                    if (RootDir.Length != 0)
                    {
                        //生成指令
                        RemoveHeadSlash(ref RootDir);
                        if (!File.Exists(FilePath))
                        {
                            strMsg = FilePath + " " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
                            return false;
                        }
                        string tmp = "";
                        string tmpPath = "";
                        //new architecture
                        if (FilePath.IndexOf("AlarmMacro_") > -1)
                        {
                            int numAP = FilePath.IndexOf("AlarmMacro_") + 11;
                            tmp = FilePath.Substring(numAP, FilePath.LastIndexOf(".") - numAP);
                            tmpPath = tmp;
                            if (tmp == "COM")
                            {
                                tmp = "Common";
                                tmpPath = "COM";
                            }
                            PackingFiles.Add(FilePath);
                            DisplayFiles.Add(RootDir + "\\OCRes\\" + tmp + "\\String\\" + "AlarmMacro_" + tmpPath + ".xml");
                        }
                    }
                    else
                    {
                        strMsg = "\\Shared " + ResMap.Lookup("MMI::Common::NotFindRegStr");
                        return false;
                    }
                }
                bReset = true;
            }

            return true;

        }
        private bool PackageParamForInstall(string SrcPath, ref string strMsg, ref bool bReset,
            ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // param.dat from the Parameter folder goes to <Sys>\Data\param.dat. A missing file or
            // an empty Sys path returns false with a message.
            string SysStr = Paths.CncDir.Sys;
            if (File.Exists(SrcPath + "\\Parameter\\param.dat"))
            {
                if (SysStr.Length != 0)
                {
                    RemoveHeadSlash(ref SysStr);
                    //生成指令
                    PackingFiles.Add(SrcPath + "\\Parameter\\" + "param.dat");
                    DisplayFiles.Add(SysStr + "\\" + "Data\\param.dat");
                    bReset = true;
                    return true;
                }
                else
                {
                    strMsg = "\\System " + ResMap.Lookup("MMI::Common::NotFindRegStr");
                }
            }
            else
            {
                strMsg = SrcPath + "\\Parameter\\param.dat " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
            }
            return false;
        }
        private bool PackageParamExForInstall(string SrcPath, ref string strMsg, ref bool bReset, ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // paramext.pxt goes to <Paths.Dir.Sys>\Res. Other files are language files mapped like
            // the ladder strings, with the RBit prefix tested first. Unlike AlarmMacro, a missing
            // ParameterExt folder is an error.
            string OutDispPath = "";
            if (Directory.Exists(SrcPath + "\\ParameterExt"))
            {
                string RootDir = Paths.Res.RootDir;
                List<string> FilePaths = new List<string>();
                Tools.Disk.GetAllSubFiles(FilePaths, SrcPath + "\\ParameterExt");
                for (int i = 0; i < FilePaths.Count; i++)
                {
                    string FilePath = FilePaths[i];
                    if (FilePath.IndexOf("paramext.pxt") > -1)
                    {//xxx\Res\paramext.pxt
                        OutDispPath = Paths.Dir.Sys;
                        if (OutDispPath.Length != 0)
                        {
                            RemoveHeadSlash(ref OutDispPath);
                            PackingFiles.Add(SrcPath + "\\ParameterExt\\" + "paramext.pxt");
                            DisplayFiles.Add(OutDispPath + "\\Res" + "\\paramext.pxt");
                        }
                        else
                        {
                            strMsg = "\\System " + ResMap.Lookup("MMI::Common::NotFindRegStr");
                            return false;
                        }
                    }
                    else
                    {
                        // Runtime
                        if (RootDir.Length != 0)
                        {
                            //生成指令
                            RemoveHeadSlash(ref RootDir);
                            if (!File.Exists(FilePath))
                            {
                                strMsg = FilePath + " " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
                                return false;
                            }
                            string tmp = "";
                            //new paramext architecture
                            if (FilePath.IndexOf("ParamExt_RBit_") > -1)
                            {
                                int numAP = FilePath.IndexOf("ParamExt_RBit_") + 14;
                                // For "ParamExt_RBit_COM.xml", tmp is "COM": the folder becomes
                                // Common while the file name keeps "COM".
                                tmp = FilePath.Substring(numAP, FilePath.LastIndexOf(".") - numAP);
                                string tmpPath = tmp;
                                if (Calleno.MMICommon.Tools.Str.Equ(tmpPath, "com"))
                                {
                                    tmpPath = "Common";
                                }
                                PackingFiles.Add(FilePath);
                                DisplayFiles.Add(RootDir + "\\OCRes" + "\\" + tmpPath + "\\String" + "\\ParamExt_RBit_" + tmp + ".xml");
                            }
                            else if (FilePath.IndexOf("ParamExt_") > -1)
                            {
                                int numAP = FilePath.IndexOf("ParamExt_") + 9;
                                tmp = FilePath.Substring(numAP, FilePath.LastIndexOf(".") - numAP);
                                string tmpPath = tmp;
                                if (Calleno.MMICommon.Tools.Str.Equ(tmpPath, "com"))
                                {
                                    tmpPath = "Common";
                                }
                                PackingFiles.Add(FilePath);
                                DisplayFiles.Add(RootDir + "\\OCRes" + "\\" + tmpPath + "\\String" + "\\ParamExt_" + tmp + ".xml");

                            }
                        }
                        else
                        {
                            strMsg = "\\Shared " + ResMap.Lookup("MMI::Common::NotFindRegStr");
                            return false;
                        }
                    }
                }
                bReset = true;
                return true;
            }
            strMsg = SrcPath + "\\ParameterExt " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
            return false;
        }
        private bool PackageRegistryForInstall(string SrcPath, ref string strMsg, ref bool bReset,
            ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // The target swaps the disk part of Paths.CncDir.User for TargetUserDisk.
            // "\DiskA\User" becomes "DiskA\User", then the part "\User", and with TargetUserDisk
            // "DiskC" the target is "DiskC\User\registry.dat".
            if (File.Exists(SrcPath + "\\Registry\\registry.dat"))
            {
                string outPath = Paths.CncDir.User;
                RemoveHeadSlash(ref outPath);
                outPath = TargetUserDisk + outPath.Substring(outPath.IndexOf("\\", 1));

                PackingFiles.Add(SrcPath + "\\Registry\\registry.dat");
                DisplayFiles.Add(outPath + "\\registry.dat");
                bReset = true;
                return true;
            }
            strMsg = SrcPath + "\\Registry\\registry.dat " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
            return false;
        }
        private bool PackageSPLCAParamForInstall(string szSrcPath, ref string szMsg, ref bool bReset,
            ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // SerialParam.dat from the SPLCAData folder goes to <Sys>\Data. A missing file returns
            // false with a message.
            string szSysStr = Paths.CncDir.Sys;
            if (File.Exists(szSrcPath + "\\SPLCAData\\SerialParam.dat"))
            {
                if (szSysStr.Length != 0)
                {
                    RemoveHeadSlash(ref szSysStr);
                    //生成指令
                    PackingFiles.Add(szSrcPath + "\\SPLCAData\\" + "SerialParam.dat");
                    DisplayFiles.Add(szSysStr + "\\" + "Data\\SerialParam.dat");
                }
                bReset = true;
                return true;
            }
            szMsg = szSrcPath + "\\SPLCAData\\SerialParam.dat " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
            return false;
        }
        private bool PackageECamDataForInstall(string szSrcPath, ref string szMsg, ref bool bReset,
           ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // ECam.xml from the ECamData folder goes to <Sys>\Data. A missing file returns false
            // with a message.
            string szSysStr = Paths.CncDir.Sys;
            if (File.Exists(szSrcPath + "\\ECamData\\ECam.xml"))
            {
                if (szSysStr.Length != 0)
                {
                    RemoveHeadSlash(ref szSysStr);
                    //生成指令
                    PackingFiles.Add(szSrcPath + "\\ECamData\\" + "ECam.xml");
                    DisplayFiles.Add(szSysStr + "\\" + "Data\\ECam.xml");
                }
                bReset = true;
                return true;
            }
            szMsg = szSrcPath + "\\ECamData\\ECam.xml " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
            return false;
        }

        private bool PrepareCncInstallPackage(String SrcPath, ref string strMsg, ref bool bReset,
            ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // Builds the package in \DiskC from the given pairs and makes it the auto-run target.
            // False means packing or the auto-run change failed; strMsg is set only for packing
            // failures.
            string PackageName = PrepareSoftwareInstallPackage(SrcPath, @"\DiskC", ref strMsg,
                ref bReset, ref PackingFiles, ref DisplayFiles);
            if (PackageName == "")
            {
                return false;
            }

            // The path handed to ModifyAutoRun is \DiskC\<package name>, where
            // PrepareSoftwareInstallPackage wrote the file.
            return ModifyAutoRun(@"\DiskC\" + PackageName);
        }

        private string PrepareSoftwareInstallPackage(String SrcPath, String DesFolderPath, ref string strMsg, ref bool bReset,
            ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // Adds a configuration file to the pairs, zips everything, deletes the configuration
            // file, and renames the zip to package_<check value in lower case>.zip. It returns
            // that name, or "" on failure with strMsg set.
            ZipBox uZip = new ZipBox();
            string XMLStr = "OpenInstallerConfigurationFile.xml";

            List<string> ListPath;
            List<string> ListDisplayPath;
            try
            {
                ListPath = new List<string>();
                ListDisplayPath = new List<string>();

                // The three Directory entries map the package folders DiskC, DiskA and DiskC2 to
                // the root folders of the same names. Targets added without a leading backslash,
                // such as "DiskC\...", fall under them.
                ListPath.Add(@"DiskC");
                ListDisplayPath.Add(@"\DiskC");

                ListPath.Add(@"DiskA");
                ListDisplayPath.Add(@"\DiskA");

                ListPath.Add(@"DiskC2");
                ListDisplayPath.Add(@"\DiskC2");

                PrepareConfigFile(SrcPath, "OpenCNC Application", ListPath, ListDisplayPath, FillEmptyRegistry);

                if (!File.Exists(SrcPath + "\\" + XMLStr))
                {
                    strMsg = SrcPath + "\\" + XMLStr + " " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound"); return "";
                }
                PackingFiles.Add(SrcPath + "\\" + XMLStr);
                // The configuration file sits at the package root under its plain name.
                DisplayFiles.Add(XMLStr);
            }
            catch
            {
                strMsg = SrcPath + "\\" + XMLStr + " " + ResMap.Lookup("MMI::Setup::LstXMLFail");
            }

            String[] FilesMessage = PackingFiles.ToArray();
            String[] DispFileMassage = DisplayFiles.ToArray();
            // The zip is first written under a fixed name, because its check value, and so its
            // final name, is only known after compression.
            String TempPackageFile = DesFolderPath + "\\" + "package_.zip";
            //開始Package
            String ZipMsg = "";

            uZip.PutTitle(ResMap.Lookup("MMI::Restore::MsgTitle"));
            uZip.PutContext(ResMap.Lookup("MMI::Setup::CNCData"));
            if ((ZipMsg = uZip.Compress(FilesMessage, DispFileMassage, TempPackageFile, 5, "")).Length != 0)
            {
                strMsg = ZipMsg;
                return "";
            }
            //清理暫存檔
            Tools.Disk.File.CheckAndRemove(SrcPath + "\\" + XMLStr);
            //Calculate CRC of zip
            String KeyString = "";
            //Get CRC string from CRC Key
            bool TmpRet = Tools.Disk.File.GetCRC(TempPackageFile, ref KeyString);
            if (TmpRet == false)
            {
                strMsg = ResMap.Lookup("MMI::Common::CalCRCFail");
                return "";
            }

            Tools.Disk.File.CheckAndMove(TempPackageFile, DesFolderPath + "\\" + "package_" + KeyString.ToLower() + ".zip");
            bReset = true;

            return "package_" + KeyString.ToLower() + ".zip";
        }

        /// <summary>
        /// Supplies an empty WindowsRegistry element, so packages built for restores carry no
        /// registry keys.
        /// </summary>
        private XmlElement FillEmptyRegistry(XmlDocument TargetXML)
        {
            return TargetXML.CreateElement("WindowsRegistry");
        }
        /// <summary>
        /// 準備Config file來封包
        /// </summary>
        /// <param name="strDirPath">指定的資料夾路徑</param>
        /// <param name="strName">xml的name欄文字</param>
        private static void PrepareConfigFile(string strDirPath, string strName, List<string> PackingDir, List<string> DisplayDir, DumpRegistryKeys ptrDumpFunc)
        {
            // Writes OpenInstallerConfigurationFile.xml into strDirPath with an OpenInstaller root
            // and an Install element named strName, version "0.0.0". It adds one recursive
            // Directory per index, with PackingDir[i] as source and DisplayDir[i] as destination,
            // then ptrDumpFunc's element. DisplayDir needs at least as many entries as PackingDir.
            XmlDocument outputXML = new XmlDocument();
            XmlElement pRoot = outputXML.CreateElement("OpenInstaller");
            outputXML.AppendChild(pRoot);
            XmlNode pInstall = outputXML.CreateElement("Install");

            //Name Attribut
            XmlAttribute uNameAttribute = outputXML.CreateAttribute("name");
            uNameAttribute.Value = strName;
            //Version Attribut
            XmlAttribute uVerAttribute = outputXML.CreateAttribute("version");
            uVerAttribute.Value = "0.0.0";

            pInstall.Attributes.Append(uNameAttribute);
            pInstall.Attributes.Append(uVerAttribute);

            for (int i = 0; i < PackingDir.Count; i++)
            {
                XmlNode pDirectory = outputXML.CreateElement("Directory");

                //Path Attribut
                XmlAttribute uPathAttribute_S = outputXML.CreateAttribute("source");
                uPathAttribute_S.Value = PackingDir[i];
                XmlAttribute uPathAttribute_D = outputXML.CreateAttribute("destination");
                uPathAttribute_D.Value = DisplayDir[i];
                //Recursive Attribut
                XmlAttribute uRecuAttribute = outputXML.CreateAttribute("recursive");
                uRecuAttribute.Value = "True";

                pInstall.AppendChild(pDirectory);
                pDirectory.Attributes.Append(uPathAttribute_S);
                pDirectory.Attributes.Append(uPathAttribute_D);
                pDirectory.Attributes.Append(uRecuAttribute);

                pInstall.AppendChild(pDirectory);
            }
            pRoot.AppendChild(pInstall);

            XmlNode pRegistryRoot = ptrDumpFunc(outputXML);

            pRoot.AppendChild(pRegistryRoot);
            string szXmlPath = strDirPath + "\\" + "OpenInstallerConfigurationFile.xml";
            outputXML.Save(szXmlPath);
        }

        private bool PackCncPackage(string strDirPath, string strName, ref String strPackageFile)
        {
            // Packs the configuration file, with registry keys from Tools.CE.RegKey.DumpCNC,
            // together with the files in <RootDir>\Shared\Windows placed under Windows\. The
            // configuration maps that folder to \Windows.
            List<string> PackingDir = new List<string>();

            List<string> DisplayDir = new List<string>();
            PackingDir.Add("Windows");
            DisplayDir.Add("\\Windows");
            PrepareConfigFile(strDirPath, strName, PackingDir, DisplayDir, Tools.CE.RegKey.DumpCNC);

            string szOpenInstallerPath = strDirPath + "\\OpenInstallerConfigurationFile.xml";
            if (!File.Exists(szOpenInstallerPath))
                return false;

            List<string> PackingFiles = new List<string>();
            List<string> DisplayFiles = new List<string>();
            PackingFiles.Add(szOpenInstallerPath);
            DisplayFiles.Add("OpenInstallerConfigurationFile.xml");

            DirectoryInfo uDir = new DirectoryInfo(Paths.Res.RootDir + @"\Shared\Windows");
            foreach (FileInfo uFileInfo in uDir.GetFiles("*.*"))
            {
                PackingFiles.Add(uFileInfo.FullName);
                DisplayFiles.Add(@"Windows\" + uFileInfo.Name);
            }

            string TempPackageFilePath = strDirPath + "\\" + "package_xxx.zip";


            {
                ZipBox uZip = new ZipBox();
                uZip.PutTitle(ResMap.Lookup("MMI::Setup::ImgUpgrade::ImageSettingsTilte"));
                uZip.PutContext(ResMap.Lookup("MMI::Setup::ImgUpgrade::ImageSettings"));
                if (uZip.Compress(PackingFiles.ToArray(), DisplayFiles.ToArray(), TempPackageFilePath, 5, "").Length != 0)
                    return false;
            }

            string KeyString = "";
            if (!Tools.Disk.File.GetCRC(TempPackageFilePath, ref KeyString))
                return false;

            // The zip is renamed to package_<check value> in strDirPath, replacing an older file
            // of that name. Unlike PrepareSoftwareInstallPackage, the check value is used as
            // returned.
            strPackageFile = strDirPath + "\\" + "package_" + KeyString + ".zip";
            Tools.Disk.File.CheckAndRemove(szOpenInstallerPath);
            Tools.Disk.File.CheckAndRemove(strPackageFile);
            Tools.Disk.File.CheckAndMove(TempPackageFilePath, strPackageFile);
            return true;
        }

        private static void CheckAndAddToList(string strPath, ref List<string> FileList)
        {
            // Adds the path only when the file exists, so callers get lists of existing files.
            if (File.Exists(strPath))
            {
                FileList.Add(strPath);
            }
        }
        private void RemoveHeadSlash(ref string strPath)
        {
            // Removes one leading backslash: "\DiskC\Sys" becomes "DiskC\Sys", and a path without
            // one is left as it is.
            if (strPath.StartsWith("\\"))
            {
                strPath = strPath.Substring(1);
            }
        }
        private bool PrepareAuthoFileForPackage(String SrcPath, ref string strMsg, ref bool bReset,
            ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // Autho.xml from the AuthoData folder goes to <full System path>\Data\Autho.xml. A
            // missing file or an empty System path returns false with a message.
            string SrcPath2 = SrcPath + "\\AuthoData\\Autho.xml";
            string SysStr = Path.GetFullPath(Cnc.LookupDirs("System"));
            if (File.Exists(SrcPath2))
            {
                if (SysStr.Length != 0)
                {
                    //生成指令
                    RemoveHeadSlash(ref SysStr);
                    PackingFiles.Add(SrcPath + "\\AuthoData\\" + "Autho.xml");
                    DisplayFiles.Add(SysStr + "\\" + "Data\\Autho.xml");
                    bReset = true;
                    return true;
                }
                else
                {
                    strMsg = "\\System " + ResMap.Lookup("MMI::Common::NotFindRegStr");
                }
            }
            else
            {
                strMsg = SrcPath2 + " " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
            }
            return false;
        }

        #region ButtonEvent
        /// <summary>
        /// Selects the direction in BackupInstallAction: copy out to a backup, or bring files in
        /// for an install.
        /// </summary>
        private enum EAction
        {
            Backup = 0,
            Install = 1
        }
        #endregion
        #region delegate For Registry backup

        /// <summary>
        /// Signature of the function that supplies the registry element PrepareConfigFile appends
        /// after Install. FillEmptyRegistry and Tools.CE.RegKey.DumpCNC are passed for it.
        /// </summary>
        public delegate XmlElement DumpRegistryKeys(XmlDocument TargetXML);
        
        #endregion
        #region stop structure
        /// <summary>
        /// Set as a window's StoppedParameter before Start and returned as CallBackParameter in the
        /// Stopped handlers. Method selects the server install kind, and FailMessage becomes
        /// strReturnErrMsg for several results.
        /// </summary>
        private struct TStoppedPara
        {
            public OcApiTCP.TModifyMethods Method;
            public string SuccessMessage;	//安裝完的訊息
            public string FailMessage;		//安裝失敗的訊息
        }
        #endregion
    }
}
