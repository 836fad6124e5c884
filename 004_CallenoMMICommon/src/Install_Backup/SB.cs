/*
 * Backs up the controller's disks into zip packages and installs a package from local media.
 * LocalBackup builds file lists from SBUtility. It writes an installer descriptor to the single
 * path SBUtility.PackageXML and zips the lists through ZipFiles. With isInternalDisk set, it makes
 * two archives: the \DiskC list is stored in Dir_DiskA and the \DiskA list in Dir_DiskC. Otherwise
 * it makes one archive in the directory chosen in FileDialogBox. ZipFiles compresses the files,
 * computes the archive's CRC and copies the archive to a name carrying that CRC. WriteMsg needs
 * InitMsgQueue to have run first, because the queue field stays null until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.MessagingCE;
using System.Text;
using System.Xml;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.Install_Backup
{
    public class SB
    {
        public enum SBType
        {
            Null = -1,
            SB_Backup = 0,
            SB_Install = 1,
            Install = 2,
        }
        /// <summary>
        /// Chooses the branch in LocalBackup; Init resets it to false, which selects the
        /// external-disk path.
        /// </summary>
        public static Boolean isInternalDisk = false;
        public static SBType Type = SBType.Null;
        /// <summary>
        /// Null until InitMsgQueue; WriteMsg and DeinitMsgQueue dereference it, so calling them
        /// first throws NullReferenceException.
        /// </summary>
        private static P2PMessageQueue m_SB_MsgQue = null;
        public static void Init()
        {
            isInternalDisk = false;
            Type = SBType.Null;
        }
        public static void InitMsgQueue()
        {
            // The first argument false opens the named queue "SB" as a writing end, so anything
            // reading a queue of that name receives the text sent by WriteMsg.
            m_SB_MsgQue = new P2PMessageQueue(false, "SB");
        }
        public static void DeinitMsgQueue()
        {
            m_SB_MsgQue.Close();
        }
        public static void WriteMsg(String strFormat, params Object[] objs)
        {
            // The text is formatted first and then ASCII-encoded, so any non-ASCII character
            // arrives as '?'.
            Message Msg = new Message(
                                Encoding.ASCII.GetBytes(String.Format(strFormat, objs)), false);
            // A timeout of 0 means Send does not wait for room in the queue.
            m_SB_MsgQue.Send(Msg, 0);
        }

        public static void WriteMsg(int nPersent, String strFormat, params Object[] objs)
        {
            // The percentage travels as the message's integer info value next to the text; for
            // example, 40 with "Zip..." lets a reader show both.
            Message Msg = new Message(nPersent,
                                            Encoding.ASCII.GetBytes(String.Format(strFormat, objs)),
                                            false);
            m_SB_MsgQue.Send(Msg, 0);
        }

        public static Boolean bCanRestoreInternalDisk
        {
            // True only when both disks can be restored; one false flag makes the whole internal
            // disk unrestorable.
            get { return SBUtility.bCanRestoreDiskC && SBUtility.bCanRestoreDiskA; }
        }

        /// <summary>
        /// ZipFiles first writes &lt;name&gt;.zip and then copies it to a CRC-stamped name, so name
        /// "SB" leaves SB.zip next to SB_&lt;crc&gt;.zip. These patterns delete such intermediate
        /// archives.
        /// </summary>
        public static void CheckAndRemoveRedundantFile()
        {
            if (Directory.Exists(SBUtility.Dir_DiskA))
            {
                Disk.File.DeletePattern(SBUtility.Dir_DiskA, "SB.zip");
            }

            if (Directory.Exists(SBUtility.Dir_DiskC))
            {
                Disk.File.DeletePattern(SBUtility.Dir_DiskC, "SB.zip");
            }

            if (Directory.Exists(@"\DiskA"))
            {
                Disk.File.DeletePattern(@"\DiskA", @"*_SB_CRC.zip");
            }
        }

        public static void LocalInstall(String strSourceDir, String strFile, ref String strMsg)
        {
            String strSourceFullPath = strSourceDir + @"\" + strFile;
            String strDestDir = @"\DiskC\";
            String crc = "";

            // The CRC check runs first because the crc it returns becomes part of the destination
            // name. On a CRC or space failure a message box is shown and strMsg is left unchanged;
            // only success writes it.
            if (!Disk.File.CheckCRC(strSourceFullPath, ref crc))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::CRCFail"));
                return;
            }

            if (!Disk.CheckSpace(strDestDir, strSourceFullPath))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::LeakMemory"));
                return;
            }

            // For example, crc "1A2B" gives \DiskC\package_1A2B.zip, and Copy overwrites an
            // existing file of that name.
            String strDestFile = strDestDir + "package_" + crc + ".zip";
            System.IO.File.Copy(strSourceFullPath, strDestFile, true);
            CEInit.ReplaceInstallPackage(strDestFile);

            strMsg = ResMap.Lookup("MMI::Restore::MsgTitle") + ResMap.Lookup("MMI::Setup::InstallSuccess");
        }

        public static void LocalBackup(ref String strMsg)
        {
            // Both directories are created before the lists are built, so the zips that follow
            // always have a target folder.
            List<String> DiskC_Files = new List<string>();
            List<String> DiskA_Files = new List<string>();

            // Check and make sure the backup directory is exist.
            Disk.Dir.CheckAndCreate(SBUtility.Dir_DiskC);
            Disk.Dir.CheckAndCreate(SBUtility.Dir_DiskA);

            // Build Backup list
            SBUtility.ProcessDiskCFileList(DiskC_Files);
            SBUtility.ProcessDiskAFileList(DiskA_Files);

            if (isInternalDisk)
            {
                BackupToInternalDisk(DiskC_Files, DiskA_Files, ref strMsg);
            }
            else
            {
                // Only the external backup includes the drive tuning files. It also merges the
                // \DiskA list into the \DiskC list so that everything goes into one archive.
                ProcessDriverParamFileList(DiskC_Files);
                DiskC_Files.AddRange(DiskA_Files);
                BackupToExternalDisk(DiskC_Files, ref strMsg);
            }
        }

        /// <summary>
        /// Every SavePackageXML call overwrites the same PackageXML file. The \DiskC archive must
        /// therefore be finished before the \DiskA descriptor is written, or it would pack the
        /// wrong descriptor. Any error text from the second zip is left in strMsg for the caller.
        /// </summary>
        private static void BackupToInternalDisk(List<String> DiskC_Files, List<String> DiskA_Files, ref String strMsg)
        {
            // Package PackageXML
            SavePackageXML(EPackageType.DiskC);
            DiskC_Files.Add(SBUtility.PackageXML);

            String[] szDiskCFiles = DiskC_Files.ToArray();
            // Backup System Backup Copy - DiskC
            // Delete DiskA SB.zip first
            Calleno.MMICommon.Tools.Disk.File.DeletePattern(SBUtility.Dir_DiskA, SBUtility.FileFilter);
            ZipFiles(szDiskCFiles, SBUtility.Dir_DiskA, "SB", ref strMsg);

            // A non-empty strMsg means the first zip failed, so no second archive is made.
            if (strMsg.Length > 0)
            {
                return;
            }
            SavePackageXML(EPackageType.DiskA);
            DiskA_Files.Add(SBUtility.PackageXML);

            String[] szDiskAFiles = DiskA_Files.ToArray();
            // Backup System - DiskA
            // Delete DiskC SB.zip first
            Calleno.MMICommon.Tools.Disk.File.DeletePattern(SBUtility.Dir_DiskC, SBUtility.FileFilter);
            ZipFiles(szDiskAFiles, SBUtility.Dir_DiskC, "SB", ref strMsg);
        }

        /// <summary>
        /// ".zip" and what follows are cut off the selected file name if present. "_SB" is
        /// appended only if it is absent.
        /// </summary>
        private static void BackupToExternalDisk(List<String> Disk_Files, ref String strMsg)
        {
            String strFileName = FileDialogBox.SelectedFileName;
            String strTargetDir = FileDialogBox.SelectedDirPath + "\\";
            //去除文件名後的副檔名
            int iZip = strFileName.IndexOf(".zip");
            if (iZip >= 0)
                strFileName = strFileName.Substring(0, iZip);
            if (strFileName.LastIndexOf("_SB") < 0)
                strFileName += "_SB";

            SavePackageXML(EPackageType.DiskC_DiskA);
            Disk_Files.Add(SBUtility.PackageXML);

            // Gathering System Info 
            Disk.Dir.CheckAndCreate("SystemInfoTxt");

            String SystemInfoPath = SystemInfo.CreateConfigTxtFile("SystemInfoTxt");
            // An empty path means no system-info file was produced, and the archive is made
            // without one.
            if (SystemInfoPath.Length > 0)
                Disk_Files.Add(SystemInfoPath);

            // Gathering Drives Info
            SerialServoInfo.Refresh();
            SerialServoInfo.CreateConfigTxtFile("SystemInfoTxt");

            // Backup System - DiskC , DiskA
            String[] szTotalFiles = Disk_Files.ToArray();
            ZipFiles(szTotalFiles, strTargetDir, strFileName, ref strMsg);

            // The temporary folder is removed only after ZipFiles returns, because its files must
            // already be in the archive.
            Disk.Dir.CheckAndRemove("SystemInfoTxt");
        }

        /// <summary>
        /// Bit flags: DiskC_DiskA is DiskC | DiskA, so both tests in SavePackageXML pass for it.
        /// </summary>
        private enum EPackageType
        {
            DiskC = 0x01,
            DiskA = 0x02,
            DiskC_DiskA = 0x03,
        }

        /// <summary>
        /// For DiskC_DiskA (3), the Install node gets \DiskC, \Windows and \DiskA directory entries
        /// plus the registry dump. For DiskA alone it gets only \DiskA and an empty WindowsRegistry
        /// element. The DelKey entry for the Authority subkey is prepended so that it comes first
        /// among the registry entries.
        /// </summary>
        private static void SavePackageXML(EPackageType pkgType)
        {
            // Create Document
            XmlDocument targetDoc = new XmlDocument();
            XmlElement OpenInstaller_Node = targetDoc.CreateElement("OpenInstaller");
            targetDoc.AppendChild(OpenInstaller_Node);
            XmlElement Install_Node = PackageInstallNode(targetDoc, OpenInstaller_Node);

            if ((pkgType & EPackageType.DiskC) > 0)
            {
                PackageDirNode(@"\DiskC", targetDoc, Install_Node);
                PackageDirNode(@"\Windows", targetDoc, Install_Node);
            }
            if ((pkgType & EPackageType.DiskA) > 0)
            {
                PackageDirNode(@"\DiskA", targetDoc, Install_Node);
            }
            // Process \DiskC registrs
            if((pkgType & EPackageType.DiskC) > 0)
            {
                XmlElement WindowsRegistry_Node = targetDoc.CreateElement("WindowsRegistry");
                WindowsRegistry_Node = Calleno.MMICommon.Tools.CE.RegKey.DumpCNC(targetDoc);
                XmlElement newSub_Node = targetDoc.CreateElement("RegValue");
                newSub_Node.SetAttribute("key", "HKEY_LOCAL_MACHINE");
                newSub_Node.SetAttribute("subkey", "SOFTWARE\\Calleno\\OpenCNC\\CNC\\Authority");
                newSub_Node.SetAttribute("action", "DelKey");
                WindowsRegistry_Node.PrependChild(newSub_Node);
                OpenInstaller_Node.AppendChild(WindowsRegistry_Node);
            }
            // For backup to External Disk, no need to install registry
            else if ((pkgType & EPackageType.DiskA) > 0)
            {
                XmlElement WindowsRegistry_Node = targetDoc.CreateElement("WindowsRegistry");
                OpenInstaller_Node.AppendChild(WindowsRegistry_Node);
            }


            // Save Package.xml to disk
            targetDoc.Save(SBUtility.PackageXML);
        }
        private static XmlElement PackageInstallNode(XmlDocument TargetXML, XmlElement OpenInstaller_Node)
        {
            XmlElement Install_Node;
            int WinOSVersion = Calleno.MMICommon.Tools.WinOS.Ver;
            string KernelCommit = Ver.Kernel();
            string Cpu = Platform.isARM ? "ARM" : "X86";
            string OSVersion = "WindowsCE_" + WinOSVersion;
            string NCName = Calleno.OpenCNC.Cnc.OptionProtect.Machine;
            // For example, machine "X", OS version 6 and kernel "abc" give version "X6_abc" and
            // platform "WindowsCE_6".
            string Version = NCName + WinOSVersion + "_" + KernelCommit;
            Install_Node = TargetXML.CreateElement("Install");
            Install_Node.SetAttribute("name", "Calleno Cnc");
            Install_Node.SetAttribute("version", Version);
            Install_Node.SetAttribute("platform", OSVersion);
            Install_Node.SetAttribute("cpu", Cpu);
            Install_Node.SetAttribute("model", Machine.CncModel);
            OpenInstaller_Node.AppendChild(Install_Node);
            return Install_Node;
        }

        /// <summary>
        /// Entitle directory with source and destination is identical. 
        /// Thus there is no need to call XmlNode.Add()
        /// </summary>
        /// <param name="strDir">ex. \DiskC, \DiskX, \Windows</param>
        /// <param name="TargetXML"></param>
        /// <param name="Install_Node"></param>
        private static void PackageDirNode(String strDir, XmlDocument TargetXML, XmlElement Install_Node)
        {
            XmlElement New_Node;
            New_Node = TargetXML.CreateElement("Directory");
            New_Node.SetAttribute("source", strDir);
            New_Node.SetAttribute("destination", strDir);
            New_Node.SetAttribute("recursive", "True");
            Install_Node.AppendChild(New_Node);
        }
        private static void ProcessDriverParamFileList(List<String> DiskC_Files)
        {
            //drivers tunning init
            String strMsg = "";
            // The error text stays local, so a tuning-parameter failure does not stop the backup;
            // the archive is simply made without those files.
            List<String> strTunningFileFullPaths = null;

            if (Machine.SerialServo.isConnect)
            {
                if (!Directory.Exists(@"\DriverParameter"))
                {
                    Directory.CreateDirectory(@"\DriverParameter");
                }
                strTunningFileFullPaths = Scr_SerialTunning.BackupTunningParam(@"\DriverParameter", ref strMsg);
                if ((strTunningFileFullPaths == null) || (strMsg.Length > 0))
                {
                    return;
                }
                DiskC_Files.AddRange(strTunningFileFullPaths);
            }
        }
        private static void ZipFiles(String[] strFiles, String strTargetDir, String strFileName, ref string strMsg)
        {
            // Backup System - DiskC , DiskA
            String crc = "";
            // CRC file need independent handle, add CRC when it's not contains
            String strDestFile = strTargetDir + strFileName + ".zip";

            ZipBox Zippinger = new ZipBox();
            //顯示檔名 
            Zippinger.PutContext(ResMap.Lookup("MMI::Zip") + strFileName + ".zip");
            // The same array is passed for both file-list arguments, with compression level 5 and
            // the dialog's comment. Non-empty text means failure and ends the method before any
            // CRC work.
            strMsg = Zippinger.Compress(strFiles, strFiles, strDestFile, 5, FileDialogBox.FileComment);
            if (strMsg.Length > 0)
                return;

            bool isGetCRC = Disk.File.GetCRC(strDestFile, ref crc);
            String strFullPath;
            if (!isGetCRC)
            {
                strMsg = ResMap.Lookup("MMI::Common::CalCRCFail");
                return;
            }
            // Replace changes every "CRC" in the name. For example, "job_SB_CRC" with crc "1F3A"
            // becomes job_SB_1F3A.zip, while "SB" becomes SB_1F3A.zip. The unrenamed <name>.zip
            // stays behind.
            if (strFileName.IndexOf("_CRC") > -1)
            {
                strFullPath = strTargetDir + strFileName.Replace("CRC", crc) + ".zip";
            }
            else
            {
                strFullPath = strTargetDir + strFileName + "_" + crc + ".zip";
            }
            // Any existing file with the same CRC name is removed first, so a rerun with identical
            // content replaces it.
            Disk.File.CheckAndRemove(strFullPath);
            Disk.File.CopyFile(strDestFile, strFullPath, true, true);
        }
    }
}
