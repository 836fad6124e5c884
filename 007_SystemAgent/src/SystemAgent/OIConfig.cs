/*
 * Writes an installer package description as XML for the chosen package type. SavePackageXML
 * builds a root OpenInstaller element holding two children. The first is an Install element whose
 * attributes come from PackageInstallNode, with one Directory child per package directory. The
 * second is a WindowsRegistry element, which for some types is replaced by a dump of the CNC
 * registry. PackageInstallNode refreshes the static registry fields through ReadWindowsReg on
 * every call, so the header reflects the registry at save time.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using OpenNETCF.Win32;
using Calleno.MMICommon.Tools;

namespace SystemAgent
{
    public class OIConfig
    {
        /// <summary>
        /// DiskC, DiskA and DiskC_DiskA share the detailed Calleno Cnc header. MB and CNC get a
        /// bare header with version 0.0.0.
        /// </summary>
        public enum EPackageType { DiskC,
                                   DiskA,
                                   DiskC_DiskA,
                                   MB,
                                   CNC}

        #region -----Variable-----

        //[Registry]
        static string m_strMachineType;
        /// <summary>
        /// Filled by ReadWindowsReg just before each use and shared by all callers through these
        /// static fields.
        /// </summary>
        static string m_strPrdVersion;
        static string m_strKnlVersion;
        static string m_strMachineModel;
     
        #endregion ----------------

        //=======================================================================
        public static void SavePackageXML(EPackageType pkgType,
                                          List<string> PackageDisplayDir,
                                          string strPackageXML)
        {
            //Save file
            XmlDocument xmlOI = new XmlDocument();
            XmlElement OI_Node = xmlOI.CreateElement("OpenInstaller");
            xmlOI.AppendChild(OI_Node);

            //Evaluate Install Node and Child
            XmlElement Install_Node = xmlOI.CreateElement("Install");

            switch (pkgType)
            {
                case EPackageType.DiskC:
                case EPackageType.DiskA:
                case EPackageType.DiskC_DiskA:
                    PackageInstallNode("Calleno Cnc", true, Install_Node);
                    break;
                case EPackageType.MB:
                    PackageInstallNode("OpenCNC Application", false, Install_Node);
                    break;
                case EPackageType.CNC:
                    PackageInstallNode("OpenCNC Registry", false, Install_Node);
                    break;
            }

            // Appending Install here places it before WindowsRegistry in the saved file; its
            // Directory children are added to it afterwards.
            OI_Node.AppendChild(Install_Node);

            //Evaluate Package Dir Node and Child
            PackageDirNode(PackageDisplayDir, Install_Node, xmlOI);

            //Evaluate WindowsRegistry Node and Child
            XmlElement Reg_Node = xmlOI.CreateElement("WindowsRegistry");

            // Only DiskC, DiskC_DiskA and CNC include the registry dump. DiskA and MB keep the
            // empty WindowsRegistry element created above.
            switch (pkgType)
            {
                case EPackageType.DiskC:
                case EPackageType.DiskC_DiskA:
                case EPackageType.CNC:
                    // The element returned by DumpCNC takes the place of the empty one, which is
                    // never attached to the document.
                    Reg_Node = CE.RegKey.DumpCNC(xmlOI);
                    break;
                default:
                    break;
            }

            OI_Node.AppendChild(Reg_Node);

            //Save File
            xmlOI.Save(strPackageXML);
        }

        //-----------------------------------------------------------------------
        private static void PackageInstallNode(string strName, 
                                               bool bDetail,
                                               XmlElement Install_Node)
        {
            ReadWindowsReg();

            //Platform + CPU
            int n_Platform;
            n_Platform = System.Environment.OSVersion.Version.Major;

            string strPlatform = "WindowsCE_" + n_Platform.ToString();

            string strVersion;
            if (bDetail == true)
            {
                // Example: machine type M, OS major version 5 and product version 1.2 give version
                // M5_1.2 and platform WindowsCE_5.
                strVersion = m_strMachineType +
                             n_Platform.ToString() +
                             "_" +
                             m_strPrdVersion;

                string strCPU = (Calleno.MMICommon.Platform.isARM == true) ? "ARM" : "X86";

                Install_Node.SetAttribute("name", strName);
                Install_Node.SetAttribute("version", strVersion);
                Install_Node.SetAttribute("platform", strPlatform);
                Install_Node.SetAttribute("cpu", strCPU);
                // Only the detailed header carries platform, cpu and model; the other branch
                // writes just name and version.
                Install_Node.SetAttribute("model", m_strMachineModel);
            }
            else
            {
                strVersion = "0.0.0";
                Install_Node.SetAttribute("name", strName);
                Install_Node.SetAttribute("version", strVersion);
            }
        }

        //-----------------------------------------------------------------------
        private static void PackageDirNode(List<string> PackageDisplayDir,
                                           XmlElement Install_Node,
                                           XmlDocument TargetXML)
        {
            //Package File
            List<string> PackageSrcDir = new List<string>(PackageDisplayDir);
            // Sources are rewritten in a copy, so the caller's list is left unchanged and still
            // supplies the destinations.
            for (int i = 0; i < PackageDisplayDir.Count; i++)
            {
                // Only a single leading backslash is stripped. The path \DiskA becomes the
                // relative source DiskA, while the destination stays \DiskA.
                if (PackageSrcDir[i].IndexOf("\\") == 0)
                    PackageSrcDir[i] = PackageSrcDir[i].Substring(1);

                XmlElement Dir_Node = TargetXML.CreateElement("Directory");
                Dir_Node.SetAttribute("source", PackageSrcDir[i]);
                Dir_Node.SetAttribute("destination", PackageDisplayDir[i]);
                Dir_Node.SetAttribute("recursive", "True");

                Install_Node.AppendChild(Dir_Node);
            }
        }

        //-----------------------------------------------------------------------
        private static void ReadWindowsReg()
        {
            m_strMachineType =
            OpenNETCF.Win32.Registry.LocalMachine.GetCNCKeyValue("MachineType");
            m_strPrdVersion =
            OpenNETCF.Win32.Registry.LocalMachine.GetCNCKeyValue("ProductVersion");
            m_strKnlVersion =
            OpenNETCF.Win32.Registry.LocalMachine.GetCNCKeyValue("KernelVersion");
            m_strMachineModel =
            OpenNETCF.Win32.Registry.LocalMachine.GetCNCKeyValue("MachineModule"); 
        }
    }
}
