/*
 * Collects controller identity, version, option and licence data once into static strings and
 * writes them out as a bilingual text report. The static constructor fills the fields from the Cnc
 * objects, ResMap, Ver and the Ident registry key. The properties and CreateConfigTxtFile only
 * read these gathered values. The CPU board, maker ID and image version are set only under a
 * condition; otherwise they keep their "N/A" default.
 */
using System;

using Calleno.OpenCNC;
using OpenNETCF.Win32;
using Calleno;

namespace Calleno.MMICommon.Tools
{
    public class SystemInfo
    {
        #region Data Member

        /// <summary>
        /// The count of option indexes the constructor probes, 0 through 75.
        /// </summary>
        const int OPTION_Number = 76;


        static string m_szSerialNo = "N/A";
        static string m_szMachineModel = "N/A";
        static string m_szMachineType = "N/A";
        static string m_szCncVersion = "N/A";
        static string m_szPrdVersion = "N/A";
        static string m_szCpuBoard = "N/A";
        static string m_szImageVersion = "N/A";
        /// <summary>
        /// Starts empty rather than "N/A" because enabled option indexes are appended to it. The
        /// constructor swaps in "N/A" if none are found.
        /// </summary>
        static string m_szCncOption = "";        
        static string m_szUserTimeLimit = "N/A";
        static string m_szMakerID = "N/A";
        //Extern Data
        static string m_szConfigTxtFile = "SystemInformation.txt";
        #endregion

        #region Property
        public static String SerialNo
        {
            get { return m_szSerialNo; }
        }
        public static String MachineModel
        {
            get { return m_szMachineModel; }
        }
        public static String MachineType
        {
            get { return m_szMachineType; }
        }
        public static String CncVersion
        {
            get { return m_szCncVersion; }
        }
        public static String PrdVersion
        {
            get { return m_szPrdVersion; }
        }
        public static String CpuBoard
        {
            get { return m_szCpuBoard; }
        }
        public static String ImageVersion
        {
            get { return m_szImageVersion; }
        }
        public static String CncOption
        {
            get { return m_szCncOption; }
        }
        public static String UserTimeLimit
        {
            get { return m_szUserTimeLimit; }
        }
        public static String MakerID
        {
            get { return m_szMakerID; }
        }
        #endregion
 
        #region Method
        /// <summary>
        /// Runs once, before the first access to any static member, so every property and the
        /// report see the gathered values.
        /// </summary>
        static SystemInfo()
        {
           // Cnc Information
            m_szSerialNo = Cnc.OptionProtect.SerialNo;
            m_szMachineModel = Machine.CncModel;
            m_szMachineType = Cnc.OptionProtect.Machine;
            m_szPrdVersion = ResMap.Lookup("ProductVerValue");
            m_szCncVersion = Ver.Kernel();

            // An empty platform name leaves the "N/A" default in place.
            if (Cnc.Hardware.MainBoardPlatformName.Length > 0)
            {
                m_szCpuBoard = Cnc.Hardware.MainBoardPlatformName;
            }

            // Builds a space-separated list that ends with a trailing space. With options 3 and 10
            // enabled, the result is "3 10 ".
            for (int index = 0; index < OPTION_Number; index++)
            {
                if (Cnc.OptionProtect.isOptionEnabled(index) > 0)
                {
                    m_szCncOption += index.ToString() + " ";
                }
            }            
            if (m_szCncOption.Length == 0)
            {
                m_szCncOption = "N/A";
            }

            // A status of zero is reported as "No Limit"; any other status shows the remaining
            // time as a string.
            if (Cnc.OptionProtect.Status == 0)
            {
                m_szUserTimeLimit = "No Limit";
            }
            else
            {
                m_szUserTimeLimit = Cnc.OptionProtect.TimeRemain.ToString();
            }

            // Only a nine-character seed yields a maker ID, which is its first four characters.
            if (Cnc.OptionProtect.PassSeed.Length == 9)
            {
                m_szMakerID = Cnc.OptionProtect.PassSeed.Substring(0, 4);
            }

            RegistryKey localMachine = Registry.LocalMachine;
            // The key may be absent, in which case the image version stays "N/A".
            RegistryKey regIdent = localMachine.OpenSubKey("Ident", true);

            if (regIdent != null)
            {
                if (regIdent.GetType("NKVer") == "DWORD")
                {
                    // The DWORD is divided by 100 to form the version, so 600 becomes "6" and 650
                    // becomes "6.5".
                    double dblTemp = Convert.ToDouble(regIdent.GetValue("NKVer").ToString())/100;
                    m_szImageVersion = dblTemp.ToString();
                }

                regIdent.Close();
            }
        }
        #endregion

        #region Static Method
        /// <summary>
        /// Returns the full path of the written file, or an empty string if anything inside the try
        /// fails.
        /// </summary>
        public static string CreateConfigTxtFile(string szDstFolder)
        {
            string szTect = szDstFolder + "\\" + m_szConfigTxtFile;

            // The old report is removed first because FileMode.CreateNew below throws when the
            // file already exists.
            Disk.File.CheckAndRemove(szTect);

            try
            {
                System.IO.MemoryStream MemoryStrim = new System.IO.MemoryStream();                
                using (System.IO.StreamWriter MemoryWriter = new System.IO.StreamWriter(MemoryStrim))
                {
                    MemoryWriter.WriteLine("Cnc资讯(Cnc Info.)");
                    MemoryWriter.WriteLine("\t控制器序号(Serial No.):\t\t" + m_szSerialNo);
                    MemoryWriter.WriteLine("\t机型代码(Machine Model):\t" + m_szMachineModel);
                    MemoryWriter.WriteLine("\t机床属性(Machine Type):\t\t" + m_szMachineType);                    
                    MemoryWriter.WriteLine("\t软件版本(CNC Version):\t\t" + m_szCncVersion);
                    MemoryWriter.WriteLine("\t主机板型号(CPU Board):\t\t" + m_szCpuBoard);
                    MemoryWriter.WriteLine("\t印象档版本(Image Version):\t" + m_szImageVersion);
                    MemoryWriter.WriteLine("\t软件功能选项(CNC Option):\t" + m_szCncOption);
                    MemoryWriter.WriteLine("\t使用期限(Use Until):\t\t" + m_szUserTimeLimit);
                    MemoryWriter.WriteLine("\t机械厂代码(Maker ID):\t\t" + m_szMakerID);

                    // Flushing pushes the writer's buffered text into the memory stream; without
                    // it, WriteTo could copy an incomplete or empty stream.
                    MemoryWriter.Flush();

                    //產生Stream
                    System.IO.FileStream File = System.IO.File.Open(szTect, System.IO.FileMode.CreateNew);
                    MemoryStrim.WriteTo(File);
                    File.Close();
                    MemoryWriter.Close();
                    MemoryStrim.Close();
                }
            }
            catch
            {
                return "";
            }

            return szTect;            
        }
        #endregion
    }
}
