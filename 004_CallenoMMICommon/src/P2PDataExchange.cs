/*
 * Gives a small 3×3 matrix type and a static helper that turns CNC operation-log records into
 * display text and posts UI actions to the CNC log. GetLogDisplay routes each 16-bit ID/Data
 * record by bits 8–11 of the ID to date, time, alarm, tool-compensation or generic event
 * formatters. The generic formatter looks up text in a table loaded once by LogTableReader.
 * PostActionLog sends an action either as a table code under event 0x1005 or as a CRC-16 of its
 * uppercase name under 0x1004. The alarm class helpers map enum values and short names in both
 * directions.
 */
using System;
using System.MessagingCE;
using System.Windows.Forms;
using System.Text;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Nine doubles in row-major naming (M&lt;row&gt;&lt;column&gt;); the default value is the zero
    /// matrix.
    /// </summary>
    public struct Matrix3D
    {
        public double M11;
        public double M12;
        public double M13;
        public double M21;
        public double M22;
        public double M23;
        public double M31;
        public double M32;
        public double M33;
        /// <summary>
        /// The three vectors become columns. For example, VecX = (1,0,0) fills M11 = 1, M21 = 0,
        /// M31 = 0.
        /// </summary>
        public Matrix3D(Vector3D VecX, Vector3D VecY, Vector3D VecZ)
        {
            M11 = VecX.X;
            M12 = VecY.X;
            M13 = VecZ.X;

            M21 = VecX.Y;
            M22 = VecY.Y;
            M23 = VecZ.Y;

            M31 = VecX.Z;
            M32 = VecY.Z;
            M33 = VecZ.Z;
        }
        public Matrix3D(double A11, double A12, double A13, double A21, double A22, double A23, double A31, double A32, double A33)
        {
            M11 = A11;
            M12 = A12;
            M13 = A13;
            M21 = A21;
            M22 = A22;
            M23 = A23;
            M31 = A31;
            M32 = A32;
            M33 = A33;
        }
        /// <summary>
        /// Returns a swapped copy and leaves this value untouched. For a matrix whose columns are
        /// orthonormal axes, this copy is also its inverse.
        /// </summary>
        public Matrix3D Transpose()
        {
            Matrix3D Result = new Matrix3D();
            Result.M11 = M11;
            Result.M12 = M21;
            Result.M13 = M31;

            Result.M21 = M12;
            Result.M22 = M22;
            Result.M23 = M32;

            Result.M31 = M13;
            Result.M32 = M23;
            Result.M33 = M33;

            return Result;
        }
        /// <summary>
        /// Each Result.Mij is the sum over k of A.Mik·B.Mkj. The operand order matters, since A*B
        /// generally differs from B*A.
        /// </summary>
        public static Matrix3D operator *(Matrix3D A, Matrix3D B)
        {
            Matrix3D Result = new Matrix3D();
            Result.M11 = A.M11 * B.M11 + A.M12 * B.M21 + A.M13 * B.M31;
            Result.M12 = A.M11 * B.M12 + A.M12 * B.M22 + A.M13 * B.M32;
            Result.M13 = A.M11 * B.M13 + A.M12 * B.M23 + A.M13 * B.M33;

            Result.M21 = A.M21 * B.M11 + A.M22 * B.M21 + A.M23 * B.M31;
            Result.M22 = A.M21 * B.M12 + A.M22 * B.M22 + A.M23 * B.M32;
            Result.M23 = A.M21 * B.M13 + A.M22 * B.M23 + A.M23 * B.M33;

            Result.M31 = A.M31 * B.M11 + A.M32 * B.M21 + A.M33 * B.M31;
            Result.M32 = A.M31 * B.M12 + A.M32 * B.M22 + A.M33 * B.M32;
            Result.M33 = A.M31 * B.M13 + A.M32 * B.M23 + A.M33 * B.M33;

            return Result;
        }
        public double Det
        {
            get
            {
                // Expanded by the rule of Sarrus: the identity gives 1, and 0 means the columns
                // are linearly dependent.
                return M11 * M22 * M33 + M12 * M23 * M31 + M13 * M21 * M32 - M11 * M23 * M32 - M12 * M21 * M33 - M13 * M22 * M31;
            }
        }
    }
    public class Log
    {
        /// <summary>
        /// Built once when Log is first used; its LogTable is keyed by the 16-bit event ID.
        /// </summary>
        private static LogTableReader logtablerdr = new LogTableReader();
        internal static IDInfo GetIDInfo(UInt16 EventID)
        {
            IDInfo Value;
            if (logtablerdr.LogTable.TryGetValue(EventID, out Value))
                return Value;
            else
                return null;
        }

        /// <summary>
        /// ID 0x05 is tested before the switch because 0x05 &amp; 0x0F00 is 0 and would otherwise
        /// fall to the default branch. For example, 0x0C12 selects the alarm formatter, while 50
        /// (0x32) and 0x1005 both reach the default branch.
        /// </summary>
        public static String GetLogDisplay(Cnc.TOPLog LogDataBuffer)
        {
            string LogInfo = "";
            if (LogDataBuffer.ID == 0x05)
            {
                LogInfo = OPLogKeysConverter.ConvertToString((OPLogKeys)LogDataBuffer.Data);
                return LogInfo;
            }

            switch ((UInt16)(LogDataBuffer.ID & 0x0F00))
            {
                case 0x0300:
                    LogInfo = GetDateDisplay(LogDataBuffer);
                    break;
                case 0x0400:
                    LogInfo = GetTimeDisplay(LogDataBuffer);
                    break;
                case 0x0C00:
                    LogInfo = GetAlarmDisplay(LogDataBuffer);
                    break;

                default:
                    if (LogDataBuffer.ID == 50)
                        LogInfo = GetToolCompeOnChangeDisplay(LogDataBuffer);
                    else
                        LogInfo = GetEventDisplay(LogDataBuffer);
                    break;
            };
            return LogInfo;
        }

        /// <summary>
        /// When TouchType is 0, only these exact, case-sensitive names are logged; any other
        /// TouchType logs every action.
        /// </summary>
        private static string[] ScrAction = new string[] {  "ShowMenuMachine", "ShowMenuMain", 
                                                     "ShowMenuWorkPieceCord", "ShowMenuProgram", "BackMenuProgram",
                                                     "ShowMenuRun", "ShowMenuAlarm", "ShowMenuParameter", "ShowMenuDiagnostic"
                                                  };
        /// <summary>
        /// The uppercase name is looked up in the 0x1005 entry's NameTable. A hit posts that code;
        /// a miss, or a missing entry, posts 0x1004 with the CRC-16 of the uppercase ASCII name, so
        /// unlisted actions still get a repeatable 16-bit value.
        /// </summary>
        public static void PostActionLog(String Action)
        {
            if ((Machine.Param.TouchType == 0) && (Array.IndexOf(ScrAction, Action) == -1))
                return;

            IDInfo TargetInfo = GetIDInfo((UInt16)0x1005);
            UInt16 Data;
            if (TargetInfo != null)
            {
                if (TargetInfo.NameTable.TryGetValue(Action.ToUpper(), out Data))
                    OpenCNC.Cnc.OPLogPost((UInt16)0x1005, Data);
                else
                    OpenCNC.Cnc.OPLogPost((UInt16)0x1004,
                        Crc16Utility.ComputeChecksum(System.Text.Encoding.ASCII.GetBytes(Action.ToUpper())));
            }
            else
                OpenCNC.Cnc.OPLogPost((UInt16)0x1004,
                        Crc16Utility.ComputeChecksum(System.Text.Encoding.ASCII.GetBytes(Action.ToUpper())));
        }
        public static void PostUserOnChangeLog()
        {
            // Posts event 51 with the value of PLC R register 5997 as its data.
            OpenCNC.Cnc.OPLogPost((UInt16)51, (UInt16)Cnc.PLC.RRegister[5997]);
        }
        /// <summary>
        /// Classes not listed return "", so an alarm line then starts directly with the number.
        /// </summary>
        public static String GetAlarmClassIDName(OpenCNC.EAlarmClassID ClassID)
        {
            String Name = "";

            switch (ClassID)
            {
                case OpenCNC.EAlarmClassID.COM:
                    Name = "COM";
                    break;
                case OpenCNC.EAlarmClassID.COR:
                    Name = "COR";
                    break;
                case OpenCNC.EAlarmClassID.MAR:
                    Name = "MAR";
                    break;
                case OpenCNC.EAlarmClassID.MOT:
                    Name = "MOT";
                    break;
                case OpenCNC.EAlarmClassID.OP:
                    Name = "OP";
                    break;
                case OpenCNC.EAlarmClassID.PLC:
                    Name = "PLC";
                    break;
                case OpenCNC.EAlarmClassID.PLCH:
                    Name = "PLCH";
                    break;
                case OpenCNC.EAlarmClassID.SPD:
                    Name = "SPD";
                    break;
                case OpenCNC.EAlarmClassID.MSG:
                    Name = "MSG";
                    break;
                case OpenCNC.EAlarmClassID.SERVO:
                    Name = "SERVO";
                    break;
                case OpenCNC.EAlarmClassID.YASKAWA:
                    Name = "YAS";
                    break;
                case OpenCNC.EAlarmClassID.SYNQNET:
                    Name = "SYN";
                    break;
                case OpenCNC.EAlarmClassID.CUSTOMERPLC:
                    Name = "SPLCA";
                    break;
                default:
                    break;
            }
            return Name;
        }
        /// <summary>
        /// Reverses GetAlarmClassIDName for its 13 names, including "YAS" to YASKAWA and "SYN" to
        /// SYNQNET. Matching is exact and case-sensitive, and any other text gives RESERVE_001.
        /// </summary>
        public static OpenCNC.EAlarmClassID GetAlarmClassID(String ClassIDName)
        {
            OpenCNC.EAlarmClassID RetVal;
            switch (ClassIDName)
            {
                case "COM":
                    RetVal = OpenCNC.EAlarmClassID.COM;
                    break;
                case "COR":
                    RetVal = OpenCNC.EAlarmClassID.COR;
                    break;
                case "MAR":
                    RetVal = OpenCNC.EAlarmClassID.MAR;
                    break;
                case "MOT":
                    RetVal = OpenCNC.EAlarmClassID.MOT;
                    break;
                case "OP":
                    RetVal = OpenCNC.EAlarmClassID.OP;
                    break;
                case "PLC":
                    RetVal = OpenCNC.EAlarmClassID.PLC;
                    break;
                case "PLCH":
                    RetVal = OpenCNC.EAlarmClassID.PLCH;
                    break;
                case "SPD":
                    RetVal = OpenCNC.EAlarmClassID.SPD;
                    break;
                case "MSG":
                    RetVal = OpenCNC.EAlarmClassID.MSG;
                    break;
                case "SERVO":
                    RetVal = OpenCNC.EAlarmClassID.SERVO;
                    break;
                case "YAS":
                    RetVal = OpenCNC.EAlarmClassID.YASKAWA;
                    break;
                case "SYN":
                    RetVal = OpenCNC.EAlarmClassID.SYNQNET;
                    break;
                case "SPLCA":
                    RetVal = OpenCNC.EAlarmClassID.CUSTOMERPLC;
                    break;
                default:
                    RetVal = OpenCNC.EAlarmClassID.RESERVE_001;
                    break;
            }
            return RetVal;
        }
        private static Boolean isServoAlarm(String szClassID)
        {
            // These classes have their alarm numbers shown in hex with an "h" suffix.
            if (szClassID == "YAS" || szClassID == "SYN" || szClassID == "SERVO")
                return true;
            else
                return false;
        }
        private static String GetDateDisplay(Cnc.TOPLog LogDataBuffer)
        {
            string LogInfo = "";

            // The day comes from the ID's low byte, the month from Data's high byte and the year
            // from Data's low byte, each printed as at least two digits.
            Int32 nDay = LogDataBuffer.ID & 0x00FF;
            Int32 nMonth = (LogDataBuffer.Data >> 8 & 0x00FF);
            Int32 nYear = (LogDataBuffer.Data & 0x00FF);

            LogInfo = nDay.ToString("00") + "/" + nMonth.ToString("00") + "/" + nYear.ToString("00");

            return LogInfo;
        }
        private static String GetTimeDisplay(Cnc.TOPLog LogDataBuffer)
        {
            string LogInfo = "";

            // For example, ID 0x0407 with Data 0x0C1E gives seconds 7, hour 12 and minute 30,
            // printed "12:30:07".
            Int32 nSec = LogDataBuffer.ID & 0x00FF;
            Int32 nHour = (LogDataBuffer.Data >> 8 & 0x00FF);
            Int32 nMin = (LogDataBuffer.Data & 0x00FF);

            LogInfo = nHour.ToString("00") + ":" + nMin.ToString("00") + ":" + nSec.ToString("00");

            return LogInfo;
        }
        private static String GetAlarmDisplay(Cnc.TOPLog LogDataBuffer)
        {
            string LogInfo = "";
            String szClassID = GetAlarmClassIDName((OpenCNC.EAlarmClassID)(LogDataBuffer.ID & 0x00FF));
            String szAlarmNo = "";
            // ID bits 12–15 move down to bits 8–11 and are ORed with Data bits 0–9, while Data
            // bits 10–15 give the count. For example, ID 0xA0xx with Data 0x0C12 gives number
            // 0xA12 (2578) and count 3, printed "<class>A12h 3" for servo classes or "<class>2578
            // 3" otherwise.
            Int32 nAlarmNo = ((LogDataBuffer.ID & 0xF000) >> 4) | (LogDataBuffer.Data & 0x03FF);
            if (isServoAlarm(szClassID))
                szAlarmNo = nAlarmNo.ToString("X") + "h";
            else
                szAlarmNo = nAlarmNo.ToString();

            Int32 nAlarmCount = (LogDataBuffer.Data >> 10);

            LogInfo = szClassID + szAlarmNo + " " + nAlarmCount;
            return LogInfo;
        }
        private static String GetToolCompeOnChangeDisplay(Cnc.TOPLog LogDataBuffer)
        {
            string LogInfo = "";

            String szToolNo, szCompensationType, szNum;
            // The tool number comes from Data's high byte and the compensation type from its low
            // nibble. For the two TCP types, bits 4–7 add an index: Data 0x0312 gives tool 3, type
            // value 2 and index 1.
            UInt16 nToolNo = (UInt16)(LogDataBuffer.Data >> 8);
            szToolNo = nToolNo.ToString();
            Cnc.ToolCompenstation nCompensationType = (Cnc.ToolCompenstation)(UInt16)(LogDataBuffer.Data & 0x0F);

            if ((nCompensationType == Cnc.ToolCompenstation.STYPE_TCP) || (nCompensationType == Cnc.ToolCompenstation.TYPE_TCP))
            {
                Int32 nToolJN = (LogDataBuffer.Data & 0xF0) >> 4;
                szNum = nToolJN.ToString();
                LogInfo = szToolNo + "." + nCompensationType.ToString() + szNum + "Modified";
            }
            else
                LogInfo = szToolNo + "." + nCompensationType.ToString() + "Modified";

            return LogInfo;
        }
        /// <summary>
        /// There are three fallbacks in order. An unknown ID prints ID and Data as eight hex
        /// digits; for example, ID 0x1234 with Data 0x0056 gives "0x12340056". A known ID whose
        /// Data is in DataTable uses that text. Otherwise the entry's Default format is used with
        /// Data as {0}, or the hex form if there is no Default.
        /// </summary>
        private static String GetEventDisplay(Cnc.TOPLog LogDataBuffer)
        {
            string LogInfo = "";

            IDInfo TargetDef;
            UInt16 EventID = LogDataBuffer.ID;
            UInt16 Data = LogDataBuffer.Data;
            TargetDef = GetIDInfo(EventID);
            if (TargetDef == null)
            {
                LogInfo = String.Format("0x{0:X4}{1:X4}", EventID, Data);
                return LogInfo;
            }
            if (TargetDef.DataTable.TryGetValue(Data, out LogInfo) == true)
            {
                return LogInfo;
            }
            if (TargetDef.Default != null)
                LogInfo = String.Format(TargetDef.Default, Data);
            else
                LogInfo = String.Format("0x{0:X4}{1:X4}", EventID, Data);

            return LogInfo;
        }
        internal static class Crc16Utility
        {
            /// <summary>
            /// 0xA001 is 0x8005 bit-reversed, which suits the least-significant-bit-first shifting
            /// used below.
            /// </summary>
            const ushort polynomial = 0xa001;
            static ushort[] table = new ushort[256];

            public static ushort ComputeChecksum(byte[] bytes)
            {
                // Starting from 0 with no final XOR gives CRC-16/ARC: "123456789" yields 0xBB3D,
                // and an empty array yields 0.
                ushort crc = 0;
                for (int i = 0; i < bytes.Length; ++i)
                {
                    // The low byte of the running CRC XOR the input byte picks a table entry, and
                    // the high byte shifts down into place.
                    byte index = (byte)(crc ^ bytes[i]);
                    crc = (ushort)((crc >> 8) ^ table[index]);
                }
                return crc;
            }

            public static byte[] ComputeChecksumBytes(byte[] bytes)
            {
                ushort crc = ComputeChecksum(bytes);
                // The two bytes follow the machine's byte order, as reported by
                // BitConverter.IsLittleEndian.
                return BitConverter.GetBytes(crc);
            }
            /// <summary>
            /// Runs before the first checksum is computed. Each entry is the bitwise reflected CRC
            /// of one byte value, found over 8 shifts, so the loop in ComputeChecksum handles a
            /// whole byte per table lookup.
            /// </summary>
            static Crc16Utility()
            {
                for (ushort i = 0; i < table.Length; ++i)
                {
                    ushort value = 0;
                    ushort temp = i;
                    for (byte j = 0; j < 8; ++j)
                    {
                        if (((value ^ temp) & 0x0001) != 0)
                        {
                            value = (ushort)((value >> 1) ^ polynomial);
                        }
                        else
                        {
                            value >>= 1;
                        }
                        temp >>= 1;
                    }
                    table[i] = value;
                }
            }
        }
    }
}
