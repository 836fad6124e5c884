/*
 * Wraps an update package file: it reads the package info once at construction, checks it against
 * the running controller, verifies the package's CRC32 signature, and extracts an installer and an
 * external checker program from it. Callers must read isCRCReady first, because UnzipOpenInstaller
 * and RunExtChecker only go on when that getter has set m_bCRCReady. A missing file or unreadable
 * info leaves m_pkgInfo null, which ReadAndCheckInfo reports as IncorrectProduct.
 */
using System;
using System.Text.RegularExpressions;

using System.IO;

using Calleno.MMICommon.Tools;
using MI.OpenInstaller;

namespace Calleno.MMICommon.Install_Backup
{
    public class Package
    {
         /// <summary>
         /// Results of ReadAndCheckInfo and ReadAndCheckCPU; only Success means the package suits
         /// this controller.
         /// </summary>
         public enum Err
        {
            Success,
            IncorrectCPU,
            IncorrectProduct,
            IncorrectWindowsVER,
            IncorrectMachineModel
        };


         /// <summary>
         /// Stays empty unless the file existed at construction; the CRC check and every unzip read
         /// from this path.
         /// </summary>
         private String m_szPkgFile = "";
         /// <summary>
         /// The installer is first extracted under the .new name, then renamed to this .exe path.
         /// </summary>
         private const String m_szOIexe = "DiskC\\Shared\\Dotnet\\OpenInstaller.exe";
         private const String m_szOInew = "DiskC\\Shared\\Dotnet\\OpenInstaller.new";

         Checker m_checker = new Checker();

         private PackageInfo m_pkgInfo;
         private bool m_bCRCReady = false;
         private bool m_bCheckCRC = false;

         #region properties

         public String SysName
         {
             get
             {
                 return m_pkgInfo == null ? "" : m_pkgInfo.Name;
             }
         }

         public String Version
         {
             get
             {
                 return m_pkgInfo == null ? "" : m_pkgInfo.Version;
             }
         }

         /// <summary>
         /// Runs the signature check on each read while m_bCheckCRC is false; any exception keeps
         /// the last result, which starts as false.
         /// </summary>
         public bool isCRCReady
         {
             get
             {
                 if (false == m_bCheckCRC)
                 {
                     try
                     {
                         m_bCRCReady = PackageInfo.CheckCrc32Signature(m_szPkgFile);
                     }
                     catch (Exception)
                     {
                     }
                 }
                 return m_bCRCReady;
             }
         }
         #endregion

         /// <summary>
         /// Exceptions from reading the info are swallowed, so a bad package still constructs with
         /// m_pkgInfo left null.
         /// </summary>
         public Package(String szPkgFile)
         {
           
             if(File.Exists(szPkgFile))
             {
                 m_szPkgFile = szPkgFile;
                 try
                 {
                     m_pkgInfo = new PackageInfo(szPkgFile, false);
                 }
                 catch (Exception)
                 {
                 }
             }           
         }   

        /// <summary>
        /// A package whose info could not be read counts as another product's.
        /// </summary>
        public Err ReadAndCheckInfo()
        {
            if (m_pkgInfo == null)
                return Err.IncorrectProduct;
            // The test ignores case, and only such packages are checked; any other name returns
            // Success. The checks run in this order, so only the first failure is reported.
            if (m_pkgInfo.Name.ToUpper().IndexOf("CALLENO CNC") >= 0)
            {
                if(!CheckCPU())
                {
                    return Err.IncorrectCPU;   
                }
                if (!CheckCEVersion())
                {
                    return Err.IncorrectWindowsVER;
                }
                if(!CheckMachineType())
                {
                    // A machine type mismatch is reported as IncorrectProduct, the same code as
                    // unreadable info.
                    return Err.IncorrectProduct;
                }
                if(!CheckMachineModel())
                {
                    return Err.IncorrectMachineModel;
                }
            }
            return Err.Success;
        }

        public Err ReadAndCheckCPU()
        {
            if (m_pkgInfo.Name.ToUpper().IndexOf("CALLENO CNC") >= 0)
            {
                if (!CheckCPU())
                {
                    return Err.IncorrectCPU;
                }
            }
            return Err.Success;
        }

        public bool UnzipOpenInstaller()
        {
            if (!m_bCRCReady)
            {
                return false;
            }

            // The rename uses the same root as the unzip that worked: none, or "\\" after a retry.
            string szRoot = "";
            ZipFunc.EStatus nRetVal = ZipFunc.UnzipOneFile(m_szPkgFile, m_szOInew);
            if (nRetVal != ZipFunc.EStatus.Success)
            {
                szRoot = "\\";
                nRetVal = ZipFunc.UnzipOneFile(m_szPkgFile, szRoot + m_szOInew);
                if (nRetVal != ZipFunc.EStatus.Success)
                {
                    return false;
                }               
            }
            // Unzipping to the .new name and then renaming means the .exe path is replaced only
            // after a successful unzip.
            Disk.File.SafeRename(szRoot + m_szOInew, szRoot + m_szOIexe);
            return true;
        }

        public Checker.Err RunExtChecker(ref int nExitCode, ref String szErrMsg)
        {
            if (!m_bCRCReady)
            {
                return Checker.Err.UnzipFail;
            }

            // The checker is refreshed both before the unzip and again before Execute.
            m_checker.Update();

            ZipFunc.EStatus nRetVal = UnzipChecker();          
            
            // An EOF status from the unzip is treated as success, and no checker is run.
            if (nRetVal == ZipFunc.EStatus.EOF)
            {
                return Checker.Err.Success;
            }

            if (nRetVal != ZipFunc.EStatus.Success)
            {
                return Checker.Err.UnzipFail;
            }

            m_checker.Update();
            nExitCode = m_checker.Execute();
            // Only a positive exit code fails; zero and negative codes count as success.
            if (nExitCode > 0)
            {
                szErrMsg = m_checker.ErrorMessage;
                return Checker.Err.Unknow;
            }

            return Checker.Err.Success;
        }

        /// <summary>
        /// A null CPU or any value other than ARM or X86 passes; an ARM package fails on x86 and an
        /// X86 package fails on ARM.
        /// </summary>
        private bool CheckCPU()
        {
            if (m_pkgInfo.CPU != null)
            {
                if (Str.Equ(m_pkgInfo.CPU , "ARM"))
                {
                    if(Platform.isX86)
                    {
                        return false;
                    }
                }
                else if (Str.Equ(m_pkgInfo.CPU , "X86"))
                {
                    if(Platform.isARM)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Passes when the package Version, uppercased, contains the controller's machine type,
        /// uppercased; a null Version passes.
        /// </summary>
        private bool CheckMachineType()
        {
            if (m_pkgInfo.Version != null)
            {
                string strReplaceMachineType = OpenCNC.Cnc.OptionProtect.Machine.ToUpper();
                string szPkgMachineType = m_pkgInfo.Version.ToUpper();
                if (szPkgMachineType.IndexOf(strReplaceMachineType) < 0)
                {
                    return false;
                }
            }
            return true;
        }
		
        /// <summary>
        /// The package Platform must contain "WINDOWSCE_" followed by the OS version, so a version
        /// of 6 needs "WINDOWSCE_6" somewhere in it; a null Platform passes.
        /// </summary>
        private bool CheckCEVersion()
        {
            if (m_pkgInfo.Platform != null)
            {
                string strWindowsVersion = "WINDOWSCE_" + WinOS.Ver.ToString();
                string strPackageWinVer = m_pkgInfo.Platform.ToUpper();
                if (strPackageWinVer.IndexOf(strWindowsVersion) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        private bool CheckMachineModel()
        {
            if (m_pkgInfo.Model != null)
            {
                String sztMachineModel = Machine.CncModel;
                String szPkgMachineModel = m_pkgInfo.Model;
                return isMatchModel(sztMachineModel, szPkgMachineModel);
            }
            return true;
        }

        private ZipFunc.EStatus UnzipChecker()
        {
            return ZipFunc.UnzipOneFile(m_szPkgFile, m_checker.NewName);           
        }

        /// <summary>
        /// Returns an empty string when the file did not exist at construction.
        /// </summary>
        public String szPkgFullPath
        {
            get
            {
                return m_szPkgFile;
            }
        }

        /// <summary>
        /// Appending "$" anchors only the end of the pattern, and matching is case-sensitive: the
        /// rule "M1" matches the model "XM1" but not "M1X".
        /// </summary>
        private static bool isMatchModel(string strModel, string MatchRule)
        {
            MatchRule += "$";
            Regex reg = new Regex(MatchRule);
            return reg.IsMatch(strModel);
        }
    }
}
