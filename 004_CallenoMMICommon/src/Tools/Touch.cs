/*
 * Writes the Windows CE touch driver entries under HKLM to match Machine.Param.TouchType and
 * isTouchEnable, and starts touch calibration. Initial either switches off existing driver entries
 * or hands over to ModifyTouchDriverSetting. That method maps the type to one of three entries:
 * Dmc9x00 or PMSer under Drivers\BuiltIn, or TouchKit1 there plus its settings key
 * Drivers\TouchKit. Each Add_ method first switches off a competing entry through a Remove_
 * method. It then either re-enables an existing entry by rewriting one or two values, or fills in
 * a full default set. Entries are never deleted: switching off writes Port 0 or Context 0, and
 * switching on writes the port, mode or Context 1 back.
 */
using System;
using OpenNETCF.Win32;
using System.Runtime.InteropServices;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.Tools
{
    public class Touch
    {
        /// <summary>
        /// Serial port numbers written to the Port value: COM1 for the PM9000, the PM6000 and the
        /// pre-6 Dmc9x00 setups, and COM4 for a Dmc9x00 panel on OS version 6 or later.
        /// </summary>
        const uint Touch_COM1 = 1;
        const uint Touch_COM4 = 4;
        /// <summary>
        /// Protocol numbers that Add_PMSer writes to pmode; Touch_PM9000 has the same value as
        /// Touch_COM1, but the two mean different things.
        /// </summary>
        const uint Touch_PM9000 = 1;
        const uint Touch_PM6000 = 3;

        /// <summary>
        /// Values of the TouchType parameter (0 is no panel, 9 a panel without driver changes).
        /// </summary>
        enum Touch_Type { Dmc9x00 = 1, TouchKit, PM9000, PM6000 }

        #region Register Str

        /// <summary>
        /// Registry paths are relative to HKLM; the three driver entries Dmc9x00, TouchKit1 and
        /// PMSer are subkeys of Drivers\BuiltIn.
        /// </summary>
        const string REG_BUILDIN_PATH = @"Drivers\BuiltIn";

        const string REG_DMC9X00_PATH = "Dmc9x00";
        const string REG_INDEX = "Index";
        const string REG_DLL = "Dll";
        const string REG_PREFIX = "Prefix";
        const string REG_ORDER = "Order";
        const string REG_PORT = "Port";
        const string REG_PMODE = "pmode";
        const string REG_CAX1 = "cax1";
        const string REG_CAY1 = "cay1";
        const string REG_CAX2 = "cax2";
        const string REG_CAY2 = "cay2";
         
        
        /// <summary>
        /// Parent of the TouchKit settings key, which is separate from its BuiltIn entry TouchKit1;
        /// Add_TouchKit writes both.
        /// </summary>
        const string REG_DRIVERS_PATH = "Drivers";

        const string REG_TOUCHKIT_PATH = "TouchKit";
        const string REG_TOUCHKIT1_PATH = "TouchKit1";
        const string REG_RBSIZE = "RBSIZE";
        const string REG_RBTIME = "RBTIME";
        const string REG_FLAGS = "FLAGS";
        const string REG_ZFILTERTHRESHOLD = "ZFilterThreshold";
        const string REG_ZFILTERBOUND = "ZFilterBound";
        const string REG_SOUNDTYPE = "SoundType";
        const string REG_CONTEXT = "Context";

        const string REG_PMSer_PATH = "PMSer";
        const string REG_PMSer_PROTOCOL = "Protocol";
        const string REG_PMSer_BAUDRATE = "Baudrate";
        const string REG_PMSer_MINADX = "MinADX";
        const string REG_PMSer_MINADY = "MinADY";
        const string REG_PMSer_MAXADX = "MaxADX";
        const string REG_PMSer_MAXADY = "MaxADY";
        #endregion

        /// <summary>
        /// Called directly only on AM335x CPUs with an OS version above 6, and its result is
        /// ignored.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool TouchCalibrate();

        public static void Initial()
        {
            // Type 9 keeps the cursor visible; every other type, 0 included, hides it.
            if (Machine.Param.TouchType != 9)
            {
                WinApi.ShowCursor(false);
            }

            // Type 9 always takes the else branch, where ModifyTouchDriverSetting matches no case
            // and leaves the registry as it is. Example: TouchType 3 with isTouchEnable false
            // switches the drivers off, while TouchType 3 with isTouchEnable true writes the PMSer
            // entry on COM1.
            if (Machine.Param.isTouchEnable == false && Machine.Param.TouchType != 9)
            {
                // Entries are switched off only when a driver entry with a Dll value is found, so
                // a device with no entries gets no writes.
                if (isTouchExist())
                {
                    // OS version 6 and later use PMSer where older versions use Dmc9x00; TouchKit
                    // is switched off in both cases.
                    if (WinOS.Ver >= 6)
                    {
                        Remove_PMSer();
                    }
                    else
                    {
                        Remove_Dmc9x00();
                    }
                    Remove_TouchKit();
                }
            }
            else
            {
                //enable Touch
                ModifyTouchDriverSetting();
            }
        }

        /// <summary>
        /// Mapping by TouchType: 1 becomes PMSer on COM4 with protocol 1 from version 6 on, or the
        /// Dmc9x00 entry before that. 2 is TouchKit, 3 is PMSer on COM1 with protocol 1, and 4 is
        /// PMSer on COM1 with protocol 3. Any other value, such as 0 or 9, changes nothing.
        /// </summary>
        public static void ModifyTouchDriverSetting()
        {

            switch (Machine.Param.TouchType)
            {
                case (int)Touch_Type.Dmc9x00:
                    if (WinOS.Ver >= 6)
                    {
                        Add_PMSer(Touch_COM4, Touch_PM9000);
                    }
                    else
                    {
                        Add_Dmc9x00();
                    }
                    break;

                case (int)Touch_Type.TouchKit:
                    Add_TouchKit();
                    break;

                case (int)Touch_Type.PM9000:
                    Add_PMSer(Touch_COM1, Touch_PM9000);
                    break;

                case (int)Touch_Type.PM6000:
                    Add_PMSer(Touch_COM1, Touch_PM6000);
                    break;
            }
        }

        /// <summary>
        /// Starts calibration without waiting for it to finish. OS version 6 or lower runs
        /// calibrate.exe. Above 6, AM335x CPUs call TouchCalibrate in-process and report true
        /// whatever it returns, while other CPUs run pm-tchcalib.exe with -m 9.
        /// </summary>
        public static bool DoTouchCalibration()
        {
            int calibrationPID = 0;

            if (WinOS.Ver <= 6)
            {
                calibrationPID = WinApi.CreateProcess(@"\Windows\calibrate.exe", "", IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, null);
            }
            else
            {
                if (Platform.CPU == Platform.ECPUType.AM335x)
                {
                    TouchCalibrate();
                    return true;
                }
                else
                {
                    calibrationPID = WinApi.CreateProcess(@"\Windows\pm-tchcalib.exe", " -m 9", IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, null);
                }
            }

            // CreateProcess returns 0 when the program could not be started, so false means only
            // that the launch failed, not that calibration failed.
            if (calibrationPID == 0)
            {
                return false;
            }
            return true;

         
        }

        /// <summary>
        /// Looks up the Dll value of each driver entry; a key that exists without a Dll value is
        /// not treated as a driver. The keys are opened writable but only read.
        /// </summary>
        private static bool isTouchExist()
        {
            OpenNETCF.Win32.RegistryKey regTouchKit = null;
            OpenNETCF.Win32.RegistryKey regDmc9x00 = null;
            OpenNETCF.Win32.RegistryKey regPMSer = null;

            object DmcDirveDLL = null;
            object PMSerDriverDLL = null;
            object TouchKitDriverDLL = null;

            regTouchKit = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH + "\\TouchKit1", true);
            if (regTouchKit != null)
            {
                TouchKitDriverDLL = regTouchKit.GetValue(REG_DLL);
            }

            regDmc9x00 = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH + "\\" + REG_DMC9X00_PATH, true);
            if (regDmc9x00 != null)
            {
                DmcDirveDLL = regDmc9x00.GetValue(REG_DLL);
            }

            regPMSer = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH + "\\PMSer", true);
            if (regPMSer != null)
            {
                DmcDirveDLL = regPMSer.GetValue(REG_DLL);
            }

            if (DmcDirveDLL == null && TouchKitDriverDLL == null && PMSerDriverDLL == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// When the Dmc9x00 entry exists, only Port is set back to 1, undoing Remove_Dmc9x00, and
        /// the method returns. The full default set below is written only to a newly created key.
        /// </summary>
        private static void Add_Dmc9x00()
        {
            // TouchKit is switched off before Dmc9x00 is enabled.
            Remove_TouchKit();


            OpenNETCF.Win32.RegistryKey BuildInReg;

            // Drivers\BuiltIn must already exist; a null from OpenSubKey here would throw on the
            // next line.
            OpenNETCF.Win32.RegistryKey regKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            BuildInReg = regKey.OpenSubKey(REG_DMC9X00_PATH, true);


            if (BuildInReg != null)
            {

                BuildInReg.SetValue(REG_PORT, 1);
                BuildInReg.Flush();
                regKey.Flush();
                BuildInReg.Close();
                regKey.Close();
                return;
            }
            else
            {
                if (BuildInReg == null)
                    BuildInReg = regKey.CreateSubKey(REG_DMC9X00_PATH);
            }

            // Each value is read, compared, and written only when it is missing or different.
            // Example: a stored Index of 5 is rewritten to 8, and a stored 8 is left untouched. On
            // a freshly created key every value is missing, so each one is written.
            object value = BuildInReg.GetValue(REG_INDEX);
            if (value == null || Convert.ToInt32(value) != 8)
            {
                BuildInReg.SetValue(REG_INDEX, 8);
            }
            value = BuildInReg.GetValue(REG_DLL);
            if (value == null || Convert.ToString(value) != "dmc9x00.dll")
            {
                BuildInReg.SetValue(REG_DLL, "dmc9x00.dll");
            }
            value = BuildInReg.GetValue(REG_PREFIX);
            if (value == null || Convert.ToString(value) != "SRM")
            {
                BuildInReg.SetValue(REG_PREFIX, "SRM");
            }

            value = BuildInReg.GetValue(REG_ORDER);
            if (value == null || Convert.ToInt32(value) != 4)
            {
                BuildInReg.SetValue(REG_ORDER, 4);
            }
            value = BuildInReg.GetValue(REG_PORT);
            // Compared against Touch_COM1 but written as the literal 1, which is the same port.
            if (value == null || Convert.ToInt32(value) != Touch_COM1)
            {
                BuildInReg.SetValue(REG_PORT, 1);
            }
            value = BuildInReg.GetValue(REG_PMODE);
            if (value == null || Convert.ToInt32(value) != 1)
            {
                BuildInReg.SetValue(REG_PMODE, 1);
            }
            
            // The four calibration values are fixed defaults, written as they stand.
            value = BuildInReg.GetValue(REG_CAX1);
            if (value == null || Convert.ToInt32(value) != 0x1240)
            {
                BuildInReg.SetValue(REG_CAX1, 0x1240);
            }
            value = BuildInReg.GetValue(REG_CAY1);
            if (value == null || Convert.ToInt32(value) != 0x2C50)
            {
                BuildInReg.SetValue(REG_CAY1, 0x2C50);
            }
            value = BuildInReg.GetValue(REG_CAX2);
            if (value == null || Convert.ToInt32(value) != 0xDAB0)
            {
                BuildInReg.SetValue(REG_CAX2, 0xDAB0);
            }
            value = BuildInReg.GetValue(REG_CAY2);
            if (value == null || Convert.ToInt32(value) != 0xE2A0)
            {
                BuildInReg.SetValue(REG_CAY2, 0xE2A0);
            }

            // Both the entry and its parent are flushed before closing, so the writes are
            // committed.
            BuildInReg.Flush();
            regKey.Flush();
            BuildInReg.Close();
            regKey.Close();
        }

        /// <summary>
        /// Switches off PMSer on OS version 6 or later, or Dmc9x00 before that, then enables
        /// TouchKit1. If TouchKit1 already has a Dll value, only Context is set to 1 and
        /// Drivers\TouchKit is left untouched. Otherwise both the settings key and the entry are
        /// filled with defaults.
        /// </summary>
        private static void Add_TouchKit()
        {
            if (WinOS.Ver >= 6)
            {
                Remove_PMSer();
            }
            else
            {
                Remove_Dmc9x00();
            }

            OpenNETCF.Win32.RegistryKey TouchKitOne;
            OpenNETCF.Win32.RegistryKey BuildInReg = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            OpenNETCF.Win32.RegistryKey TouchKitDrive;

            TouchKitOne = BuildInReg.OpenSubKey(REG_TOUCHKIT1_PATH, true);
            if (TouchKitOne != null)
            {
                object value = TouchKitOne.GetValue(REG_DLL);
                if (value != null)
                {
                    TouchKitOne.SetValue(REG_CONTEXT, 1);
                    TouchKitOne.Flush();
                    BuildInReg.Flush();
                    TouchKitOne.Close();
                    BuildInReg.Close();
                    return;
                }
            }

            // Drivers must exist; the TouchKit key under it is created when missing.
            OpenNETCF.Win32.RegistryKey regKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(REG_DRIVERS_PATH, true);
            TouchKitDrive = regKey.OpenSubKey(REG_TOUCHKIT_PATH, true);
            if (TouchKitDrive == null)
            {
                TouchKitDrive = regKey.CreateSubKey(REG_TOUCHKIT_PATH);
            }
            // Same compare-then-write pattern as Add_Dmc9x00: a value is written only when it is
            // missing or different.
            object regValue = TouchKitDrive.GetValue(REG_RBSIZE);
            if (regValue == null || Convert.ToInt32(regValue) != 2048)
            {
                TouchKitDrive.SetValue(REG_RBSIZE, 2048);
            }
            regValue = TouchKitDrive.GetValue(REG_RBTIME);
            if (regValue == null || Convert.ToInt32(regValue) != 10000000)
            {
                TouchKitDrive.SetValue(REG_RBTIME, 10000000);
            }
            regValue = TouchKitDrive.GetValue(REG_FLAGS);
            if (regValue == null || Convert.ToInt32(regValue) != 0x00000001)
            {
                TouchKitDrive.SetValue(REG_FLAGS, 0x00000001);
            }
            regValue = TouchKitDrive.GetValue(REG_ZFILTERTHRESHOLD);
            if (regValue == null || Convert.ToInt32(regValue) != 2048)
            {
                TouchKitDrive.SetValue(REG_ZFILTERTHRESHOLD, 2048);
            }
            regValue = TouchKitDrive.GetValue(REG_ZFILTERBOUND);
            if (regValue == null || Convert.ToInt32(regValue) != 1048577)
            {
                TouchKitDrive.SetValue(REG_ZFILTERBOUND, 1048577);
            }
            regValue = TouchKitDrive.GetValue(REG_SOUNDTYPE);
            if (regValue == null || Convert.ToInt32(regValue) != 0)
            {
                TouchKitDrive.SetValue(REG_SOUNDTYPE, 0);
            }
            // The settings key is closed here, but BuildInReg and TouchKitOne stay open for the
            // entry writes that follow.
            regKey.Flush();
            TouchKitDrive.Flush();
            regKey.Close();
            TouchKitDrive.Close();

            // TouchKitOne is null when the entry was missing; an entry that exists without a Dll
            // value is reused and completed.
            if (TouchKitOne == null)
            {
                TouchKitOne = BuildInReg.CreateSubKey(REG_TOUCHKIT1_PATH);
            }
            regValue = TouchKitOne.GetValue(REG_DLL);
            // The Dll name is built from REG_TOUCHKIT_PATH: TouchKit plus .dll gives TouchKit.dll.
            if (regValue == null || Convert.ToString(regValue) != REG_TOUCHKIT_PATH + ".dll")
            {
                TouchKitOne.SetValue(REG_DLL, REG_TOUCHKIT_PATH + ".dll");
            }
            regValue = TouchKitOne.GetValue(REG_ORDER);
            if (regValue == null || Convert.ToInt32(regValue) != 1)
            {
                TouchKitOne.SetValue(REG_ORDER, 1);
            }
            regValue = TouchKitOne.GetValue(REG_PREFIX);
            if (regValue == null || Convert.ToString(regValue) != "TKT")
            {
                TouchKitOne.SetValue(REG_PREFIX, "TKT");
            }
            regValue = TouchKitOne.GetValue(REG_INDEX);
            if (regValue == null || Convert.ToInt32(regValue) != 1)
            {
                TouchKitOne.SetValue(REG_INDEX, 1);
            }
            // Context 1 marks the entry as enabled; Remove_TouchKit writes 0 here.
            regValue = TouchKitOne.GetValue(REG_CONTEXT);
            if (regValue == null || Convert.ToInt32(regValue) != 1)
            {
                TouchKitOne.SetValue(REG_CONTEXT, 1);
            }
            BuildInReg.Flush();
            TouchKitOne.Flush();
            BuildInReg.Close();
            TouchKitOne.Close();
        }

        /// <summary>
        /// ComPort and Protocol come from ModifyTouchDriverSetting. An existing PMSer entry with a
        /// Dll value only gets its Port and pmode rewritten. A new key, or one without a Dll value,
        /// receives the full default set.
        /// </summary>
        private static void Add_PMSer(uint ComPort, uint Protocol)
        {
            // TouchKit is switched off first; Dmc9x00 is not touched here.
            Remove_TouchKit();

            OpenNETCF.Win32.RegistryKey PMSer;

            OpenNETCF.Win32.RegistryKey regKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            PMSer = regKey.OpenSubKey(REG_PMSer_PATH, true);

            if (PMSer == null)
            {
                PMSer = regKey.CreateSubKey(REG_PMSer_PATH);
            }
            else
            {
                object value = PMSer.GetValue(REG_DLL);
                if (value != null)
                {
                    PMSer.SetValue(REG_PORT, ComPort);
                    PMSer.SetValue(REG_PMODE, Protocol);
                    PMSer.Flush();
                    regKey.Flush();
                    PMSer.Close();
                    regKey.Close();
                    return;
                }
            }

            object regValue = PMSer.GetValue(REG_INDEX);
            if (regValue == null || Convert.ToInt32(regValue) != 2)
            {
                PMSer.SetValue(REG_INDEX, 2);
            }
            regValue = PMSer.GetValue(REG_DLL);
            if (regValue == null || Convert.ToString(regValue) != "pmser.dll")
            {
                PMSer.SetValue(REG_DLL, "pmser.dll");
            }
            regValue = PMSer.GetValue(REG_PREFIX);
            if (regValue == null || Convert.ToString(regValue) != "PMT")
            {
                PMSer.SetValue(REG_PREFIX, "PMT");
            }
            regValue = PMSer.GetValue(REG_ORDER);
            if (regValue == null || Convert.ToInt32(regValue) != 3)
            {
                PMSer.SetValue(REG_ORDER, 3);
            }
            // Port is compared with the ComPort argument, so moving between COM1 and COM4 rewrites
            // it.
            regValue = PMSer.GetValue(REG_PORT);
            if (regValue == null || Convert.ToInt32(regValue) != ComPort)
            {
                PMSer.SetValue(REG_PORT, ComPort);
            }
            regValue = PMSer.GetValue(REG_PMSer_PROTOCOL);
            if (regValue == null || Convert.ToInt32(regValue) != Protocol)
            {
                PMSer.SetValue(REG_PMODE, Protocol);
            }
            // The baud rate and the four MinAD and MaxAD bounds are fixed defaults.
            regValue = PMSer.GetValue(REG_PMSer_BAUDRATE);
            if (regValue == null || Convert.ToInt32(regValue) != 19200)
            {
                PMSer.SetValue(REG_PMSer_BAUDRATE, 19200);
            }
            regValue = PMSer.GetValue(REG_PMSer_MINADX);
            if (regValue == null || Convert.ToInt32(regValue) != 51)
            {
                PMSer.SetValue(REG_PMSer_MINADX, 51);
            }
            regValue = PMSer.GetValue(REG_PMSer_MINADY);
            if (regValue == null || Convert.ToInt32(regValue) != 103)
            {
                PMSer.SetValue(REG_PMSer_MINADY, 103);
            }
            regValue = PMSer.GetValue(REG_PMSer_MAXADX);
            if (regValue == null || Convert.ToInt32(regValue) != 888)
            {
                PMSer.SetValue(REG_PMSer_MAXADX, 888);
            }
            regValue = PMSer.GetValue(REG_PMSer_MAXADY);
            if (regValue == null || Convert.ToInt32(regValue) != 937)
            {
                PMSer.SetValue(REG_PMSer_MAXADY, 937);
            }

            PMSer.Flush();
            regKey.Flush();
            PMSer.Close();
            regKey.Close();
        }



        /// <summary>
        /// Switches the Dmc9x00 entry off by writing Port 0 rather than deleting it, so Add_Dmc9x00
        /// can re-enable it by writing Port 1. A missing entry leaves the registry unchanged, and
        /// the parent key is closed in both cases.
        /// </summary>
        private static void Remove_Dmc9x00()
        {
            OpenNETCF.Win32.RegistryKey BuildInReg;

            OpenNETCF.Win32.RegistryKey regKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            BuildInReg = regKey.OpenSubKey(REG_DMC9X00_PATH, true);

            if (BuildInReg != null)
            {
                BuildInReg.SetValue(REG_PORT, 0);
                BuildInReg.Flush();
                regKey.Flush();
                BuildInReg.Close();
            }
            regKey.Close();
        }

        /// <summary>
        /// Sets Context to 0 on TouchKit1 if that entry exists, and Add_TouchKit's short path
        /// writes 1 back. Drivers\TouchKit is left as it is.
        /// </summary>
        private static void Remove_TouchKit()
        {
            OpenNETCF.Win32.RegistryKey BuildInReg = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            OpenNETCF.Win32.RegistryKey TouchKit1Reg = BuildInReg.OpenSubKey(REG_TOUCHKIT1_PATH, true);

            if (TouchKit1Reg != null)
            {
                TouchKit1Reg.SetValue(REG_CONTEXT, 0);
                TouchKit1Reg.Flush();
                BuildInReg.Flush();
                TouchKit1Reg.Close();
            }

            BuildInReg.Close();
        }

        /// <summary>
        /// Switches PMSer off with Port 0 and keeps its other values. Add_PMSer later restores Port
        /// and pmode if the Dll value is still present.
        /// </summary>
        private static void Remove_PMSer()
        {
            OpenNETCF.Win32.RegistryKey PMSer;

            OpenNETCF.Win32.RegistryKey regKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            PMSer = regKey.OpenSubKey(REG_PMSer_PATH, true);

            if (PMSer != null)
            {
                PMSer.SetValue(REG_PORT, 0);
                PMSer.Flush();
                regKey.Flush();
                PMSer.Close();
            }
            regKey.Close();
        }
    }
}
