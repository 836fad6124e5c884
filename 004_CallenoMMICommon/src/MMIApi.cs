/*
 * Static helpers that sit between the operator screens and the CNC controller. Alarm records
 * become display text and help-page keys: their class, object and code are mapped to localized
 * resource lookups. External storage folders and display names are chosen from the ExtDisk_ID
 * parameter. Key events are mapped through the CncKeyToSBit table to PLC S bits and posted to the
 * operation log. Dialogs switch the function key bar before and after they are shown. Main program
 * selection validates the file, assigns it to the controller and each axis group, restores the old
 * program if the controller did not take the new one, and only then raises DoSelectedMainProgram.
 */
using System;
using System.Text;
using MessageBox = Calleno.MMICommon.ShowMessageBox;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using MI.OpenInstaller.Utility;
using System.IO;
using System.Xml.XPath;

namespace Calleno.MMICommon
{
    public class MMIApi
    {
        public static bool IsOffsetHit = false;
        /// <summary>
        /// One-shot switch: when it is set, the next CaptureForm_KeyDown logs OemPeriod in place of
        /// the real key and then clears it, so only a single key press is masked.
        /// </summary>
        public static bool bProtectOPLogPostKeydown = false;
        #region CE Make boot picture low resolution
        public static void ModifyCELoadResolution()
        {
            // The outer catch swallows anything the inner handler throws, including a failure
            // while showing the error box, so no exception ever reaches the caller.
            try
            {
                System.IO.StreamReader _oRead = null;
                System.IO.StreamWriter _oWrite = null;
                string line = "";
                int rtn = 0;
                try
                {
                    // Bootload display resolution
                    // Get hardware resolution and write it to autoexec.bat
                    if (System.IO.File.Exists("\\DiskC\\Autoexec.bat"))
                    {
                        _oRead = new System.IO.StreamReader("\\DiskC\\Autoexec.bat", System.Text.Encoding.ASCII);
                        if (_oRead != null)
                        {
                            // Output goes to a temporary file first, and the original is replaced
                            // only after the whole file has been read and written.
                            _oWrite = new System.IO.StreamWriter("\\DiskC\\Autoexec.tmp", false, System.Text.Encoding.ASCII);
                            while (!_oRead.EndOfStream)
                            {
                                line = _oRead.ReadLine();
                                rtn = line.ToLower().IndexOf("loadcepc");
                                if (rtn == -1)
                                {
                                    _oWrite.WriteLine(line);
                                    continue;
                                }

                                _oWrite.WriteLine(string.Format("@loadcepc /l:{0}x{1}x16 nk.bin", Machine.Param.ScrResolutionWidth, Machine.Param.ScrResolutionHeight));
                            }
                            // Both streams must be closed before the file operations below.
                            // Closing the writer flushes the rewritten text into Autoexec.tmp, and
                            // closing the reader releases Autoexec.bat so it can be deleted.
                            _oWrite.Close();
                            _oRead.Close();
                            // The order is delete, copy, delete. File.Copy without the overwrite
                            // flag throws if the target exists, so the original must go first, and
                            // the temporary file is removed only after the copy has succeeded.
                            System.IO.File.Delete("\\DiskC\\Autoexec.bat");
                            System.IO.File.Copy("\\DiskC\\Autoexec.tmp", "\\DiskC\\Autoexec.bat");
                            System.IO.File.Delete("\\DiskC\\Autoexec.tmp");
                        }
                    }
                }
                catch (Exception _oErr)
                {
                    // An exception can arise before either stream exists, so each one is closed
                    // only if it was created.
                    if (_oRead != null)
                    {
                        _oRead.Close();
                    }
                    if (_oWrite != null)
                    {
                        _oWrite.Close();
                    }
                    MessageBox.Show("Error: PopupAlarm => ModifyCELoadResolution " + _oErr.Message);
                }
            }
            catch
            {
            }
        }
        #endregion
        #region AlarmPanel and HelpPanel Handler
        /// <summary>
        /// Get alarm
        /// </summary>
        /// <param name="ShowTimeField"></param>
        /// <param name="AlarmContent"></param>
        /// <returns></returns>
        public static string AlarmInfo(bool ShowTimeField, TAlarmInfo AlarmContent)
        {
            // Same as AlarmInfo_Ex with the type and code prefix always shown.
            return AlarmInfo_Ex(ShowTimeField, true, AlarmContent);
        }
        /// <summary>
        /// Builds one alarm line: the optional type and code, the optional time, then the object
        /// description, the alarm's hint text and the localized message stored under
        /// AlarmMsg::&lt;type&gt;::ID=&lt;code&gt;. ShowIdField and ShowTimeField only decide
        /// whether the prefix fields appear; the message lookup runs either way.
        /// </summary>
        public static string AlarmInfo_Ex(bool ShowTimeField, bool ShowIdField, TAlarmInfo AlarmContent)
        {
            string msg = "";
            string sType = "";
            string sObj = "";
            int AxisID;
            string sCode = "";
            // The code is decimal by default. The servo and drive classes below replace it with an
            // upper-case hex code ending in h, so AlarmID 42 becomes "2Ah", and that form is also
            // what the resource lookup uses.
            sCode = AlarmContent.AlarmID.ToString();
            //Alarm Type ID  to  Aaarm Type Name
            switch (AlarmContent.ClassID)
            {
                case EAlarmClassID.Compiler:
                    sType = "Compiler";
                    break;
                case EAlarmClassID.Coordinate:
                    sType = "Coordinate";
                    // ObjectID ranges work as follows: 1–20 name an axis, passed to GetName as a
                    // zero-based index; 21–40 name NC program 1–20; 41–50 name simulator 1–10.
                    // Anything higher has no object text. For example, ObjectID 23 gives the
                    // localized "The" text, then "3", then the NcProgram text.
                    AxisID = AlarmContent.ObjectID;
                    if (AxisID < 21)
                    {
                        sObj = Machine.Axis.GetName(AxisID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                    }
                    else if (AxisID < 41)
                    {
                        AxisID -= 20;
                        sObj = ResMap.Lookup("MMI::Alarm::The") + AxisID.ToString("d0") + ResMap.Lookup("MMI::Alarm::NcProgram");
                    }
                    else if (AlarmContent.ObjectID < 51)
                    {
                        AxisID -= 40;
                        sObj = ResMap.Lookup("MMI::Alarm::The") + AxisID.ToString("d0") + ResMap.Lookup("MMI::Alarm::Simulator");
                    }
                    else
                    {
                        sObj = "";
                    }
                    break;
                case EAlarmClassID.Macro:
                    sType = "Macro";
                    break;
                case EAlarmClassID.Motion:
                    sType = "Motion";
                    // Uses the same ObjectID ranges as the Coordinate case.
                    AxisID = AlarmContent.ObjectID;
                    if (AxisID < 21)
                    {
                        sObj = Machine.Axis.GetName(AxisID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                    }
                    else if (AxisID < 41)
                    {
                        AxisID -= 20;
                        sObj = ResMap.Lookup("MMI::Alarm::The") + AxisID.ToString("d0") + ResMap.Lookup("MMI::Alarm::NcProgram");
                    }
                    else if (AlarmContent.ObjectID < 51)
                    {
                        AxisID -= 40;
                        sObj = ResMap.Lookup("MMI::Alarm::The") + AxisID.ToString("d0") + ResMap.Lookup("MMI::Alarm::Simulator");
                    }
                    else
                    {
                        sObj = "";
                    }
                    break;
                case EAlarmClassID.Operation:
                    sType = "Operation";
                    // For operation alarm 15 the ObjectID packs a program range: the part above
                    // the last two digits is the first number, and the last two digits are added
                    // to it to give the last. For example, ObjectID 1205 gives low 12, high 17 and
                    // "(O12~O17) ".
                    if (AlarmContent.AlarmID == 15)
                    {
                        int low = (int)(AlarmContent.ObjectID / 100);
                        int high = (int)(low + (AlarmContent.ObjectID % 100));
                        sObj = "(O" + low.ToString("d0") + "~O" + high.ToString("d0") + ") ";
                    }
                    break;
                case EAlarmClassID.PLC:
                    sType = "MLC";
                    break;
                case EAlarmClassID.MLCHint:
                    sType = "MLCHint";
                    break;
                case EAlarmClassID.Spindle:
                    sType = "Spindle";
                    break;
                case EAlarmClassID.Message:
                    // Macro message, not alarm
                    sType = "MSG";
                    break;
                case EAlarmClassID.Servo:
                    sType = "Servo";
                    // The servo and drive classes all use the hex code with an h suffix and treat
                    // ObjectID as a one-based axis number, with no range split.
                    sCode = string.Format("{0:X}", AlarmContent.AlarmID) + "h";
                    sObj = Machine.Axis.GetName(AlarmContent.ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                    break;
                case EAlarmClassID.SERIALPLCAXIS:
                    sType = "SERIALPLCAXIS";
                    break;
                case EAlarmClassID.Drv_DELTA:
                    sType = "Drv_DELTA";
                    sCode = string.Format("{0:X}", AlarmContent.AlarmID) + "h";
                    sObj = Machine.Axis.GetName(AlarmContent.ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                    break;
                case EAlarmClassID.Drv_YASKAWA:
                    sType = "Drv_YASKAWA";
                    sCode = string.Format("{0:X}", AlarmContent.AlarmID) + "h";
                    sObj = Machine.Axis.GetName(AlarmContent.ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                    break;
                case EAlarmClassID.Drv_CALLENO:
                    sType = "Drv_CALLENO";
                    sCode = string.Format("{0:X}", AlarmContent.AlarmID) + "h";
                    sObj = Machine.Axis.GetName(AlarmContent.ObjectID - 1, true) + ResMap.Lookup("MMI::Alarm::Axis");
                    break;
                default:
                    break;
            }
            if (ShowIdField)
                msg += sType + "   " + sCode + "   ";
            if (ShowTimeField)
                msg += AlarmContent.Time + "   ";
            // The lookup tries the code as it is, then adds one more leading zero on each pass
            // until it is five characters long. Only the first key that resolves supplies the
            // message text.
            string SearchCode = "AlarmMsg::" + sType + "::ID=";
            {
                // ALarm Code Format Checking (ex: 000001, 000011, 000111, 001111...)
                for (int i = sCode.Length; i <= 5; i++)
                {
                    string TargetCode = SearchCode + sCode;
                    // A non-null first result proves the key exists, and RemoteLookup is then
                    // called again to fetch the text that is appended.
                    if (ResMap.RemoteLookup(TargetCode) != null)
                        return msg + sObj + AlarmContent.HintText + " " + ResMap.RemoteLookup(TargetCode);
                    else if (i == 5)
                        return msg + sObj + AlarmContent.HintText + " ";
                    sCode = "0" + sCode;
                }

                // Code not found
                return msg + sObj + AlarmContent.HintText + " ";
            }
        }

        /// <summary>
        /// Maps an alarm to a help file and a section name made of a class prefix plus the AlarmID.
        /// The servo and drive classes use the hex code without the h suffix, so Servo AlarmID 42
        /// gives "ServoAlarm_2A". Classes not listed keep HelpSystemAlarm.htm with an empty
        /// section.
        /// </summary>
        public static ScreenBase.CncHelpEventArgs GetHelpData(TAlarmInfo AlarmContent)
        {
            ScreenBase.CncHelpEventArgs eHelp = new ScreenBase.CncHelpEventArgs("HelpSystemAlarm.htm", "");
            switch (AlarmContent.ClassID)
            {
                case EAlarmClassID.Operation:
                    eHelp.HelpFile = "HelpSystemAlarm.htm";
                    eHelp.HelpSession = "AlarmOperation_" + AlarmContent.AlarmID.ToString();
                    break;
                case EAlarmClassID.Compiler:
                    eHelp.HelpFile = "HelpSystemAlarm.htm";
                    eHelp.HelpSession = "AlarmComplier_" + AlarmContent.AlarmID.ToString();
                    break;
                case EAlarmClassID.Coordinate:
                    eHelp.HelpFile = "HelpSystemAlarm.htm";
                    eHelp.HelpSession = "AlarmCoordinate_" + AlarmContent.AlarmID.ToString();
                    break;
                case EAlarmClassID.Motion:
                    eHelp.HelpFile = "HelpSystemAlarm.htm";
                    eHelp.HelpSession = "AlarmMotion_" + AlarmContent.AlarmID.ToString();
                    break;
                case EAlarmClassID.Spindle:
                    eHelp.HelpFile = "HelpSystemAlarm.htm";
                    eHelp.HelpSession = "AlarmSpindle_" + AlarmContent.AlarmID.ToString();
                    break;
                case EAlarmClassID.PLC:
                    eHelp.HelpFile = "HelpPLCAlarm.htm";
                    eHelp.HelpSession = "AlarmPLC_" + AlarmContent.AlarmID.ToString();
                    break;
                case EAlarmClassID.MLCHint:
                    eHelp.HelpFile = "HelpPLCAlarm.htm";
                    eHelp.HelpSession = "AlarmPLCHint_" + AlarmContent.AlarmID.ToString();
                    break;
                case EAlarmClassID.Macro:
                    eHelp.HelpFile = "HelpMacroAlarm.htm";
                    eHelp.HelpSession = "AlarmMacro_" + AlarmContent.AlarmID.ToString();
                    break;

                case EAlarmClassID.Message:
                    eHelp.HelpFile = "HelpMacroMessage.htm";
                    eHelp.HelpSession = "MacroMessage_" + AlarmContent.AlarmID.ToString();
                    break;

                case EAlarmClassID.Servo:
                    eHelp.HelpFile = "HelpServoAlarm.htm";
                    eHelp.HelpSession = "ServoAlarm_" + string.Format("{0:X}", AlarmContent.AlarmID);
                    break;
                case EAlarmClassID.Drv_DELTA:
                    eHelp.HelpFile = "HelpDrvDeltaAlarm.htm";
                    eHelp.HelpSession = "DeltaAlarm_" + string.Format("{0:X}", AlarmContent.AlarmID);
                    break;
                case EAlarmClassID.Drv_YASKAWA:
                    eHelp.HelpFile = "HelpDrvYaskawaAlarm.htm";
                    eHelp.HelpSession = "YaskawaAlarm_" + string.Format("{0:X}", AlarmContent.AlarmID);
                    break;
                case EAlarmClassID.Drv_CALLENO:
                    eHelp.HelpFile = "HelpDrvCallenoAlarm.htm";
                    eHelp.HelpSession = "CallenoAlarm_" + string.Format("{0:X}", AlarmContent.AlarmID);
                    break;
                case EAlarmClassID.SERIALPLCAXIS:
                    eHelp.HelpFile = "HelpSerialPLCAlarm.htm";
                    eHelp.HelpSession = "SerialPLCAlarm_" + AlarmContent.AlarmID.ToString();
                    break;
                default:
                    break;
            }
            return eHelp;
        }
        #endregion
        #region External Device Path
        /// <summary>
        /// Resolves the external storage folder, using Platform.isARM as the switch that hides
        /// DiskA. Unlike GetParamExternalDevice, this path checks folders and may open the network
        /// connection.
        /// </summary>
        public static string ExternalDevice()
        {
            return ExternalDevice(Platform.isARM);
        }
        /// <summary>
        /// Returns an empty string when the chosen medium is absent or the ID is not 0–3. ID 4 has
        /// no case in this overload, so it also yields an empty string here.
        /// </summary>
        public static string ExternalDevice(bool bDiskAInvisible)
        {
            string sExtDevice = "";
            switch (Machine.Param.ExtDisk_ID)
            {
                case 0:
                    // When both floppy folders exist the later check wins, so "\Floppy Drive"
                    // takes precedence.
                    if (Directory.Exists("\\Floppy"))
                    {
                        sExtDevice = "\\Floppy";
                    }
                    if (Directory.Exists("\\Floppy Drive"))
                    {
                        sExtDevice = "\\Floppy Drive";
                    }
                    break;
                case 1:
                    // Starts as \USBDisk even if that folder is missing; \Hard Disk overrides it
                    // when present.
                    sExtDevice = "\\USBDisk";
                    if (Directory.Exists("\\USBDisk"))
                    {
                        sExtDevice = "\\USBDisk";
                    }
                    if (Directory.Exists("\\Hard Disk"))
                    {
                        sExtDevice = "\\Hard Disk";
                    }
                    break;
                case 2:
                    //if hide mode is on  file io select \USBDISK , but  NC select DiskA(Cutting Loader issue )
                    if (Directory.Exists("\\DiskA"))
                    {
                        // When DiskA exists, the hide flag sends file I/O to \USBDisk instead.
                        // Without DiskA the result stays empty whatever the flag says.
                        if (bDiskAInvisible)
                        {
                            sExtDevice = "\\USBDisk";
                        }
                        else
                        {
                            sExtDevice = "\\DiskA";
                        }
                    }
                    break;
                case 3:
                    // network connection
                    if (WNet.ConnectToNetDir())
                        sExtDevice = "\\NetWork\\CNC";
                    break;
                default:
                    break;
            }
            return sExtDevice;
        }
        /// <summary>
        /// Get ExtDevice by parameter, without connecting to the network
        /// </summary>
        /// <returns></returns>
        public static string GetParamExternalDevice()
        {
            return GetParamExternalDevice(Platform.isARM);
        }
        /// <summary>
        /// Applies the same mapping from the parameter alone: there is no network connection and no
        /// DiskA existence check, and ID 4 maps to \USBDisk2, or to \Hard Disk2 when that folder
        /// exists. ID 0 and unknown IDs give an empty string.
        /// </summary>
        public static string GetParamExternalDevice(bool bDiskAInvisible)
        {
            string sExtDevice = "";
            switch (Machine.Param.ExtDisk_ID)
            {
                case 1:
                    sExtDevice = "\\USBDisk";
                    if (Directory.Exists("\\USBDisk"))
                    {
                        sExtDevice = "\\USBDisk";
                    }
                    if (Directory.Exists("\\Hard Disk"))
                    {
                        sExtDevice = "\\Hard Disk";
                    }
                    break;
                case 2:
                    //if hide mode is on  file io select \USBDISK , but  NC select DiskA(Cutting Loader issue )
                    if (bDiskAInvisible)
                    {
                        sExtDevice = "\\USBDisk";
                    }
                    else
                    {
                        sExtDevice = "\\DiskA";
                    }
                    break;
                case 3:
                    // network connection
                    sExtDevice = "\\NetWork\\CNC";
                    break;
                case 4:
                    sExtDevice = "\\USBDisk2";
                    if (Directory.Exists("\\USBDisk2"))
                    {
                        sExtDevice = "\\USBDisk2";
                    }
                    if (Directory.Exists("\\Hard Disk2"))
                    {
                        sExtDevice = "\\Hard Disk2";
                    }
                    break;
                default:
                    break;
            }
            return sExtDevice;
        }
        /// <summary>
        /// Display name of the external disk
        /// </summary>
        /// <returns></returns>
        private static string ExternalName()
        {
            string sExtName = "";
            switch (Machine.Param.ExtDisk_ID)
            {
                case 0:
                    sExtName = "USB Floppy";
                    break;
                case 1:
                    sExtName = "USB Disk";
                    break;
                case 2:
                    sExtName = "User Disk";
                    break;
                case 3:
                    sExtName = "Network Disk";
                    break;
                case 4:
                    sExtName = "USB Disk2";
                    break;
                default:
                    break;
            }
            return sExtName;
        }
        /// <summary>
        /// Joins the device name with the localized not-ready text; for example, ID 1 gives "USB
        /// Disk" followed by the MMI::DiskNotReady resource.
        /// </summary>
        public static string ExternalDeviceNotExist()
        {
            return ExternalName() + ResMap.Lookup("MMI::DiskNotReady");
        }
        #endregion
        /// <summary>
        /// Key value to S bit table
        /// </summary>
        internal static int[] CncKeyToSBit = {
  -1, -1, -1, -1, -1, -1, -1, -1, // 0x00 - 0x07
  414, //BACK
  415, //TAB
  -1, -1,
  476, //CLEAR
  428, //RETURN
  -1, -1,
  454, //SHIFT
  429, //CONTROL
  456, //MENU (ALT)
  -1,  //PAUSE
  458, //CAPITAL
  -1, -1, -1, -1, -1, -1,
  401, //ESCAPE
  -1, -1, -1, -1,
  457, //SPACE
  473, //PRIOR PgUp
  481, //NEXT PgDown
  479, //END
  471, //HOME
  475, //LEFT
  472, //UP
  477, //RIGHT
  480, //DOWN
  -1, -1, -1, -1, //SELECT, PRINT, EXECUTE, SNAPSHOT
  482, //INSERT
  483, //DELETE
  -1,  //HELP
  411, //KEY_0
  402, //KEY_1
  403, //KEY_2
  404, //KEY_3
  405, //KEY_4
  406, //KEY_5
  407, //KEY_6
  408, //KEY_7
  409, //KEY_8
  410, //KEY_9
  -1, -1, -1, -1, -1, -1, -1,
  430, //MDI_A
  448, //MDI_B
  446, //MDI_C
  432, //MDI_D
  418, //MDI_E
  433, //MDI_F
  434, //MDI_G
  435, //MDI_H
  423, //MDI_I
  436, //MDI_J
  437, //MDI_K
  438, //MDI_L
  450, //MDI_M
  449, //MDI_N
  424, //MDI_O
  425, //MDI_P
  416, //MDI_Q
  419, //MDI_R
  431, //MDI_S
  420, //MDI_T
  422, //MDI_U
  447, //MDI_V
  417, //MDI_W
  445, //MDI_X
  421, //MDI_Y
  444, //MDI_Z
  -1, -1, -1, -1, -1, // 0x5B - 0x5F
  482, //KEY_NUMPAD0
  479, //KEY_NUMPAD1
  480, //KEY_NUMPAD2
  481, //KEY_NUMPAD3
  475, //KEY_NUMPAD4
  476, //KEY_NUMPAD5
  477, //KEY_NUMPAD6
  471, //KEY_NUMPAD7
  472, //KEY_NUMPAD8
  473, //KEY_NUMPAD9
  455, //MULTIPLY
  478, //ADD
  -1,  //SEPARATOR
  474, //SUBTRACT
  483, //DECIMAL
  -1,  //DIVIDE
  459, //F1
  460, //F2
  461, //F3
  462, //F4
  463, //F5
  464, //F6
  465, //F7
  466, //F8
  467, //F9
  468, //F10
  469, //F11
  470, //F12
  -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, // 0x7C - 0x85
  -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, // 0x86 - 0x8F
  469, //NUMLOCK
  470, //SCROLL
  -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, // 0x92 - 0x9B
  -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, // 0x9C - 0xA5
  355, //OP_F1
  356, //OP_F2
  357, //OP_F3
  358, //OP_F4
  359, //OP_F5
  360, //OP_F6
  361, //OP_F7
  362, //OP_F8
  363, //OP_F9
  364, //OP_F10
  365, //OP_F11
  366, //OP_F12
  367, //OP_F13
  368, //OP_F14
  369, //OP_F15
  370, //OP_F16
  371, //OP_F17
  372, //OP_F18
  373, //OP_F19
  374, //OP_F20
  439, //MDI_SEMICOLON
  413, //MDI_EQUAL
  451, //MDI_COMMA
  412, //MDI_HYPHEN
  452, //MDI_PERIOD
  453, //MDI_SLASH
  441, //MDI_GRAVE
  -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, // 0xC1 - 0xCA
  -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, // 0xCB - 0xD4
  -1, -1, -1, -1, -1, -1,                 // 0xD5 - 0xDA
  426, //MDI_LBRACKET
  443, //MDI_BACKSLASH
  427, //MDI_RBRACKET
  440, //MDI_QUOTE
  -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, // 0xDF - 0xE8
  489, // 0xE9
  490,
  491,
  492,
  493,
  494,
  495,
  496,
  497,
  498,
  499  // 0xF3
        };
        #region Key to SBit
        /// <summary>
        /// CncKeyToSBit is indexed by the event's KeyValue, and codes outside the table or mapped
        /// to -1 are ignored. Key up writes 0 to the mapped S bit. Several keys share one bit, such
        /// as INSERT and NUMPAD0 at 482, so releasing either one clears the bit even while the
        /// other is still held.
        /// </summary>
        private static void KeyUpMapToSBits(KeyEventArgs e)
        {
            if (e.KeyValue < 0 || e.KeyValue >= CncKeyToSBit.Length)
            {
                return;
            }
            int nSBit = CncKeyToSBit[e.KeyValue];
            if (nSBit == -1)
            {
                return;
            }
            OpenCNC.Cnc.PLC.SBit[nSBit] = 0;
        }
        /// <summary>
        /// Key down writes 255 to the mapped S bit, with the same bounds and -1 checks as the
        /// key-up path.
        /// </summary>
        private static void KeyDownMapToSBits(KeyEventArgs e)
        {
            if (e.KeyValue < 0 || e.KeyValue >= CncKeyToSBit.Length)
            {
                return;
            }
            int nSBit = CncKeyToSBit[e.KeyValue];
            if (nSBit == -1)
            {
                return;
            }
            OpenCNC.Cnc.PLC.SBit[nSBit] = 255;
        }
        public static void CaptureForm_KeyUp(object sender, KeyEventArgs e)
        {
            // S bits are left alone when KeyboardType is 9; in that case the key-up event does
            // nothing at all.
            if (Machine.Param.KeyboardType != 9)
            {
                KeyUpMapToSBits(e);
            }
        }
        public static void CaptureForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Order matters here. The RD key state machine sees every key first, even when
            // KeyboardType 9 skips the S-bit mapping. Logging comes last so the masking flag
            // applies to it.
            Calleno.MMICommon.Tools.RD.Key_StateMachine(e);
            if (Machine.Param.KeyboardType != 9)
            {
                KeyDownMapToSBits(e);
            }
            // Hide the real key in the operation log
            if (bProtectOPLogPostKeydown)
            {
                // Reassigning the parameter changes only what is logged; the caller's event
                // arguments are not altered. Clearing the flag here limits the masking to one key
                // press.
                e = new KeyEventArgs(Keys.OemPeriod);
                bProtectOPLogPostKeydown = false;
            }
            PostKeyDownLog(e);
        }
        public static bool PostKeyDownLog(KeyEventArgs e)
        {
            // Posts an operation-log record of kind 5 carrying the key data converted by
            // OPLogKeysConverter and narrowed to ushort, and returns the post result.
            return OpenCNC.Cnc.OPLogPost(new OpenCNC.Cnc.TOPLog(5, (ushort)OPLogKeysConverter.ConvertFrom(e.KeyData)));
        }
        #endregion
        #region DialogForm RESULT
        /// <summary>
        /// Switch the function key bar to the page matching the buttons
        /// </summary>
        /// <param name="buttons"></param>
        private static void ChangeFenuByMsgType(MMI_MessageBox.InputButton buttons)
        {
            // Without a function key bar nothing changes. None and OK share the OK page, and
            // button sets not listed leave the bar as it is.
            if (CustomApi.Fbr_FunctionKey == null)
            {
                return;
            }
            switch (buttons)
            {
                case MMI_MessageBox.InputButton.None:
                case MMI_MessageBox.InputButton.OK:
                    CustomApi.Fbr_FunctionKey.LinkTo("OK");
                    break;
                case MMI_MessageBox.InputButton.OKCancel:
                    CustomApi.Fbr_FunctionKey.LinkTo("OkCancel");
                    break;
                case MMI_MessageBox.InputButton.YesNo:
                    CustomApi.Fbr_FunctionKey.LinkTo("YesNo");
                    break;
            }
        }
        /// <summary>
        /// Links the function key bar to the page matching the dialog's buttons, then blocks in
        /// ShowDialog until the form closes. Afterwards it links the bar to ".." and returns the
        /// dialog's result unchanged. The bar is read again after the dialog, so if it is null at
        /// either point that step is skipped.
        /// </summary>
        public static DialogResult ShowDialogAndChangeFenu(Form mmiForm, MMI_MessageBox.InputButton inputbutton)
        {
            ChangeFenuByMsgType(inputbutton);
            DialogResult Result = mmiForm.ShowDialog();
            if (CustomApi.Fbr_FunctionKey != null)
            {
                CustomApi.Fbr_FunctionKey.LinkTo("..");
            }
            return Result;
        }
        #endregion
        #region Main Program Select
        /// <summary>
        /// Raised only after SelectMainProgram has switched to a different program successfully,
        /// with a null sender and the new file name.
        /// </summary>
        public static event DoSelectedMainProgramEventHandler DoSelectedMainProgram;
        public delegate void DoSelectedMainProgramEventHandler(object sender, MainProgramEventArgs e);
        public class MainProgramEventArgs : EventArgs
        {
            public string MainProgram;
            public MainProgramEventArgs(string mainprogram)
            {
                this.MainProgram = mainprogram;
            }
        }
        /// <summary>
        /// Returns true without raising the event when FileName is already the current program.
        /// Otherwise the file must pass the validity check, which fails silently, and the
        /// axis-group check, which shows a message, before it is assigned.
        /// </summary>
        public static bool SelectMainProgram(string FileName)
        {
            string OldFileName = OpenCNC.Cnc.State.CurrentProgram;
            // Select Same Program
            if (FileName == OpenCNC.Cnc.State.CurrentProgram)
            {
                return true;
            }
            // Check .NC File Valid Or Not
            NcFile.EFileStatus check = NcFile.CheckNCFileValid(FileName);
            if (check != NcFile.EFileStatus.Normal)
            {
                return false;
            }
            if (!NcFile.isFitAxesGpNumber(Paths.CncDir.NC + "\\" + FileName))
            {
                MessageBox.Show(OpenCNC.ResMap.Lookup("MMI::AssignMain::IsNotFirAxesGroup"));
                return false;
            }
            AssignMainProgram(FileName);
            // The controller's CurrentProgram is read back after assignment. If it did not change
            // to the new file, the previous program is assigned again, the encoding error is shown
            // and the method returns false.
            if (FileName != OpenCNC.Cnc.State.CurrentProgram)
            {
                //check Code 編碼
                AssignMainProgram(OldFileName);
                MessageBox.Show(OpenCNC.ResMap.Lookup("MMI::AssignMain::EncodingErr"));
                return false;
            }
            if (DoSelectedMainProgram != null)
            {
                DoSelectedMainProgram(null, new MainProgramEventArgs(FileName));
            }
            // These register writes run only after a successful switch, once subscribers have been
            // notified.
            OpenCNC.Cnc.PLC.RRegister[1000] = 0;
            OpenCNC.Cnc.RegistryVar[10020] = OpenCNC.Cnc.State[9];
            return true;
        }
        /// <summary>
        /// Assign All Axesgroup NCProgram
        /// </summary>
        /// <param name="filename"></param>
        public static void AssignMainProgram(string filename)
        {
            // The three-argument call always assigns the program first. The per-group assignments
            // below run only when axis groups are enabled and the file exists under the NC folder.
            OpenCNC.Cnc.AssignMainProgram(filename, 0, 0);
            // Determine if the NC file exists
            if (Machine.isEnableAxesGroup && File.Exists(Paths.CncDir.NC + "\\" + filename))
            {
                int nLineNoProg1 = Calleno.MMICommon.Tools.NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + "\\" + filename, "$1");
                int nLineNoProg2 = Calleno.MMICommon.Tools.NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + "\\" + filename, "$2");
                OpenCNC.Cnc.AssignMainProgram(1, filename, 0, nLineNoProg1 + 1);
                OpenCNC.Cnc.AssignMainProgram(2, filename, 0, nLineNoProg2 + 1);

                // The group 2 marker line is stored in MDIProg2StartLineNo when the file is
                // MDIBlock, and in AutoProg2StartLineNo for any other file.
                if (Str.Equ(filename, "MDIBlock"))
                    Machine.AxesGroup.MDIProg2StartLineNo = nLineNoProg2;
                else
                    Machine.AxesGroup.AutoProg2StartLineNo = nLineNoProg2;
            }
        }
        #endregion
    }
}
