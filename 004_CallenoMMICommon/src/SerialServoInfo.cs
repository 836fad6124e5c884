/*
 * Collects identity data for each connected serial servo drive and keeps it in two static lists,
 * one for feed axes and one for spindles. The static constructor creates both lists and runs
 * Refresh once, on first use of the class. Refresh clears the lists and refills them from the
 * drive interface, querying eight info items per drive, and GetDeviceInfoMapping turns each raw
 * item into display text. CreateConfigTxtFile writes both lists out as a text report. The
 * properties hand out the same list instances, so a later Refresh changes what earlier callers
 * hold.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class SerialServoInfo
    {
        /// <summary>
        /// These values match m_DevInfoFuncCode in order, so InfoItem[j] holds the item queried
        /// with the j-th code; for example, InfoItem[3] is SVMotorModel (20).
        /// </summary>
        private enum DevInfoFuncCode
        {
            SVPackModel     = 17,
            SVPackSoftVer   = 18,
            SVPackSN        = 19,
            SVMotorModel    = 20,
            SVMotorSN       = 21,
            ENCSoftVer      = 22,
            ENCResolution   = 23,
            ENCSensorType   = 24
        }

        public struct DeviceData
        {
            public int AxisID;
            public int AxisType;
            public SerialServoEnum.Vendor VendorID;
            public string Name;
            /// <summary>
            /// Refresh always fills eight entries, indexed like m_DevInfoFuncCode.
            /// CreateConfigTxtFile reads indices 0 to 7 without checking the length.
            /// </summary>
            public string[] InfoItem;
        }
        
        private static int[] m_DevInfoFuncCode = { 17, 18, 19, 20, 21, 22, 23, 24 };
        private static List<DeviceData> m_NormalAxisList = null;
        private static List<DeviceData> m_SpindleList = null;

        private static string m_szConfigTxtFile = "SerialServoInformation.txt";


        static SerialServoInfo()
        {
            m_NormalAxisList = new List<DeviceData>();
            m_SpindleList = new List<DeviceData>();

            Refresh();
        }


        public static List<DeviceData> NormalAxisList
        {
            get { return m_NormalAxisList; }
        }

        public static List<DeviceData> SpindleList
        {
            get { return m_SpindleList; }
        }


        public static void Refresh()
        {
            m_NormalAxisList.Clear();
            m_SpindleList.Clear();

            // The interface's axis list is updated first, so NumOfConnectServo and GetAxisInfo
            // reflect the current set of drives.
            Machine.SerialServo.UpdateAllAxesList();

            for (int i = 0; i < Machine.SerialServo.NumOfConnectServo; i++)
            {
                Machine.SerialServo.AxisInfo pAxisInfo = Machine.SerialServo.GetAxisInfo(i);
                DeviceData devData = new DeviceData();

                devData.AxisID      = pAxisInfo.AxisID;
                devData.AxisType    = pAxisInfo.AxisType;
                devData.VendorID    = pAxisInfo.VendorID;
                devData.Name        = pAxisInfo.Name;
                devData.InfoItem = new string[8];
                for (int j = 0; j < 8; j++)
                {
                    int nFuncCode = m_DevInfoFuncCode[j];
                    string str = Machine.SerialServo.GetDeviceInfo(pAxisInfo.AxisID, nFuncCode);
                    devData.InfoItem[j] = GetDeviceInfoMapping(pAxisInfo.VendorID, nFuncCode, str);
                }

                // A drive of any type other than axis or spindle is queried but kept in neither
                // list.
                switch (pAxisInfo.AxisType)
                {
                    case (int)SerialServoEnum.AxisType.SVM2_AXIS:
                        m_NormalAxisList.Add(devData);
                        break;
                    case (int)SerialServoEnum.AxisType.SVM2_SPINDLE:
                        m_SpindleList.Add(devData);
                        break;
                    default:
                        break;
                }
            }
        }


        public static string CreateConfigTxtFile(string szDstFolder)
        {
            // Any existing report at this path is removed first, because File.Open with CreateNew
            // throws if the file already exists.
            string szConfigPath = szDstFolder + "\\" + m_szConfigTxtFile;

            Disk.File.CheckAndRemove(szConfigPath);

            try
            {
                // Text goes into a memory stream and is copied to the file only at the end. The
                // Flush calls push the writer's buffer into the memory stream before WriteTo
                // copies it. Spindle blocks follow the axis blocks under the same single heading
                // line.
                MemoryStream memStream = new MemoryStream();
                using (StreamWriter writer = new StreamWriter(memStream))
                {
                    writer.WriteLine("串列资讯(SerialServo Info.)");
                    for (int i = 0; i < m_NormalAxisList.Count; i++)
                    {
                        writer.WriteLine("\t" + m_NormalAxisList[i].Name);
                        writer.WriteLine("\t驱动器型号(Drive Model):\t\t" + m_NormalAxisList[i].InfoItem[0]);
                        writer.WriteLine("\t驱动器韧体版本(Drive Software):\t\t" + m_NormalAxisList[i].InfoItem[1]);
                        writer.WriteLine("\t驱动器序号(Drive S/N):\t\t\t" + m_NormalAxisList[i].InfoItem[2]);
                        writer.WriteLine("\t马达型号(Motor Model):\t\t\t" + m_NormalAxisList[i].InfoItem[3]);
                        writer.WriteLine("\t马达序号(Motor S/N):\t\t\t" + m_NormalAxisList[i].InfoItem[4]);
                        writer.WriteLine("\t编码器韧体版本(Enc. Software):\t\t" + m_NormalAxisList[i].InfoItem[5]);
                        writer.WriteLine("\t编码器分辨率(Enc. Resolution):\t\t" + m_NormalAxisList[i].InfoItem[6]);
                        writer.WriteLine("\t编码器感测类型(Enc. Sensor Type):\t" + m_NormalAxisList[i].InfoItem[7]);
                    }
                    writer.Flush();

                    for (int i = 0; i < m_SpindleList.Count; i++)
                    {
                        writer.WriteLine("\t" + m_SpindleList[i].Name);
                        writer.WriteLine("\t驱动器型号(Drive Model):\t\t" + m_SpindleList[i].InfoItem[0]);
                        writer.WriteLine("\t驱动器韧体版本(Drive Software):\t\t" + m_SpindleList[i].InfoItem[1]);
                        writer.WriteLine("\t驱动器序号(Drive S/N):\t\t\t" + m_SpindleList[i].InfoItem[2]);
                        writer.WriteLine("\t马达型号(Motor Model):\t\t\t" + m_SpindleList[i].InfoItem[3]);
                        writer.WriteLine("\t马达序号(Motor S/N):\t\t\t" + m_SpindleList[i].InfoItem[4]);
                        writer.WriteLine("\t编码器韧体版本(Enc. Software):\t\t" + m_SpindleList[i].InfoItem[5]);
                        writer.WriteLine("\t编码器分辨率(Enc. Resolution):\t\t" + m_SpindleList[i].InfoItem[6]);
                        writer.WriteLine("\t编码器感测类型(Enc. Sensor Type):\t" + m_SpindleList[i].InfoItem[7]);
                    }
                    writer.Flush();

                    FileStream fileStream = File.Open(szConfigPath, FileMode.CreateNew);
                    memStream.WriteTo(fileStream);

                    fileStream.Close();
                    writer.Close();
                    memStream.Close();
                }
            }
            catch
            {
                // Any exception returns an empty string instead of a path, so an empty result
                // marks failure.
                return "";
            }
            return szConfigPath;
        }

        /// <summary>
        /// Turns a raw device value into display text. "0" or empty becomes "N/A". Other vendors
        /// keep the raw text. For CALLENO_M2, model and sensor-type codes are looked up in
        /// resources by raw value, and a null lookup falls back to "N/A".
        /// </summary>
        private static string GetDeviceInfoMapping(
            SerialServoEnum.Vendor VendorID,
            int nFuncCode,
            string DeviceInfo)
        {
            string szDeviceInf = DeviceInfo;

            // This "N/A" survives only if no lookup below replaces it. The lookups use the raw
            // DeviceInfo, so a "0" model code becomes the key suffix 0.
            if (DeviceInfo == "0" || DeviceInfo == "")
            {
                szDeviceInf = "N/A";
            }

            if (VendorID == SerialServoEnum.Vendor.CALLENO_M2)
            {
                switch (nFuncCode)
                {
                    case (int)DevInfoFuncCode.SVPackModel:	
                        // The key is the caption prefix plus the raw value; for example, raw value
                        // 3 gives a key ending in DriveModel3. Codes with no case here, such as
                        // serial numbers and versions, keep their raw or "N/A" text.
                        szDeviceInf = ResMap.Lookup("MMI::CallenoServo::Caption::DriveModel" + DeviceInfo);
                        break;
                    case (int)DevInfoFuncCode.SVMotorModel:
                        szDeviceInf = ResMap.Lookup("MMI::CallenoServo::Caption::MotorModel" + DeviceInfo);
                        break;
                    case (int)DevInfoFuncCode.ENCSensorType:
                        szDeviceInf = ResMap.Lookup("Browser::SerialDeviceInfo::Caption::CallenoEncType" + DeviceInfo);                        
                        break;
                    default:
                        break;
                }
                if (szDeviceInf == null)
                {
                    szDeviceInf = "N/A";
                }            
            }
            return szDeviceInf;
        }

    }
}
