/*
 * Groups static helpers that change Windows CE behaviour by writing registry values through
 * OpenNETCF: a reboot passthrough, shell status bar and clock switches, an XML dump of selected
 * key paths, FTP server setup and touch driver registration. The touch methods treat the entries
 * under Drivers\BuiltIn as switches. An Add method first calls the Remove helper for a competing
 * driver. That helper keeps the key and sets its Port or Context value to 0. The Add method then
 * either re-enables an existing entry or creates and fills a new one. Values are compared before
 * being written, so a repeated call leaves matching values untouched, and the touch methods flush
 * changed keys before closing them.
 */
using System;
using System.Collections.Generic;

namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// Windows CE 相关的操作列表
    /// </summary>
    public class CE
    {
        /// <summary>
        /// 强制重启 CE， 相当于长按开机键
        /// </summary>
        public static void SoftReboot()
        {
            // Only forwards to Platform.SoftReboot; the RD key-sequence matcher calls the same
            // method directly.
            Platform.SoftReboot();
        }

        /// <summary>
        /// Registry helpers for the shell status bar, daylight saving and a diagnostic dump; the
        /// three setters catch every exception, so a failed open or write is invisible to callers.
        /// </summary>
        public class RegKey
        {
            /// <summary>
            /// Dump 数控系统相关的注册表内容
            /// 用于把 WinCE 的注册表完整按 xml 的格式输出
            /// </summary>
            public static System.Xml.XmlElement DumpCNC(System.Xml.XmlDocument TargetXML)
            {
                // The list is passed as it stands, together with TargetXML, to
                // DumpWindowsRegistry, and that call's result is returned unchanged, so adding a
                // path here adds it to the dump.
                System.Collections.Generic.List<string> keypathlist =
                    new System.Collections.Generic.List<string>();

                keypathlist.Add("init");
                keypathlist.Add("Software\\Calleno");
                // Each pair of literals joined with + forms one key path; the split is only for
                // line length.
                keypathlist.Add("System\\CurrentControlSet\\" +
                    "Control\\Layouts\\00000409\\PS2_AT");
                keypathlist.Add("Drivers\\HID\\LoadClients\\" +
                    "Default\\Default\\1_6\\Keyboard");

                return OpenNETCF.Win32.Registry.DumpWindowsRegistry(TargetXML, keypathlist);
            }

            /// <summary>
            /// 设置 WinCE 状态栏永久置顶功能
            /// </summary>
            public static void StatusOnTop(bool bEnable)
            {
                // The flag is stored as the integer 1 or 0 rather than as a bool.
                int nValue = bEnable ? 1 : 0;
                try
                {
                    OpenNETCF.Win32.RegistryKey keycontrol =
                        OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(
                        "software\\microsoft\\shell\\OnTop", true);

                    // CreateSubKey's return value is discarded here, so the key is opened a second
                    // time with write access to get a usable handle.
                    if (keycontrol == null)
                    {
                        OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey("software\\microsoft\\shell\\OnTop");
                        keycontrol = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(
                            "software\\microsoft\\shell\\OnTop", true);
                    }
                    // If the reopen still returns null, nothing is written and the method returns
                    // quietly.
                    if (keycontrol != null)
                    {
                        // The value named Default under the OnTop key carries the switch.
                        keycontrol.SetValue("Default", nValue);
                    }
                }
                catch { }
            }

            /// <summary>
            /// 设置 WinCE 状态栏自动隐藏功能
            /// </summary>
            public static void StatusAutoHide(bool bEnable)
            {
                int nValue = bEnable ? 1 : 0;
                try
                {
                    // Same open, create and reopen sequence as StatusOnTop, applied to the
                    // AutoHide key; Default again holds 1 or 0.
                    OpenNETCF.Win32.RegistryKey keycontrol =
                        OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(
                        "software\\microsoft\\shell\\AutoHide", true);

                    if (keycontrol == null)
                    {
                        OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey("software\\microsoft\\shell\\AutoHide");
                        keycontrol = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(
                            "software\\microsoft\\shell\\AutoHide", true);
                    }
                    if (keycontrol != null)
                    {
                        keycontrol.SetValue("Default", nValue);
                    }
                }
                catch { }
            }

            /// <summary>
            /// 设置 WinCE 夏令时间
            /// </summary>
            public static void StatusDaylightSaving(bool bEnable)
            {
                int nValue = bEnable ? 1 : 0;
                // The clock key path is kept in one variable because it is used for the open, the
                // create and the reopen.
                string szRegPath = "software\\microsoft\\clock";
                try
                {
                    OpenNETCF.Win32.RegistryKey keycontrol =
                        OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(szRegPath, true);

                    if (keycontrol == null)
                    {
                        OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey(szRegPath);
                        keycontrol = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(szRegPath, true);
                    }
                    if (keycontrol != null)
                    {
                        // AutoDST under the clock key receives 1 when bEnable is true and 0 when
                        // it is false.
                        keycontrol.SetValue("AutoDST", nValue);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Prepares the FTPD registry entry and records the directory it ends up pointing at in
        /// DefaultPath.
        /// </summary>
        public class FTP
        {
            /// <summary>
            /// ConfigServer - 启动 Server 并设置 Default 目录为 如下的注册表项
            /// \\Software\\Calleno\\OpenCnc\\Cnc\\SystemConfig\\
            /// </summary>
            /// 
            static string m_szDefaultPath = "";
            /// <summary>
            /// Empty until ConfigServer has run; afterwards it holds DefaultDir as read back from
            /// the FTPD key, and Convert.ToString turns a missing value into an empty string.
            /// </summary>
            public static string DefaultPath { get { return m_szDefaultPath; } }

            // Default value of ID is 3
            public static void ConfigServer()
            {
                // read param id
                int id_param = 3;
                // Parameter 3219 chooses which SystemConfig subkey is read; when ParamLoadFile
                // returns false the default 3 is kept, and a parameter value of 5 selects the
                // subkey named 5.
                if (SystemAgent.ParamUtil.ParamLoadFile())
                    id_param = SystemAgent.ParamUtil.ParamGetValue(3219);

                string szRegConfigKeyName = "Software\\Calleno\\OpenCnc\\Cnc\\SystemConfig\\" + id_param.ToString();
                OpenNETCF.Win32.RegistryKey keySysConfig =
                OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(szRegConfigKeyName, true);

                string szRegTemp = "Comm\\FTPD";

                // NcFiles from the chosen SystemConfig key becomes the FTP default directory
                // below; keySysConfig is dereferenced without a null check, so the subkey for
                // id_param has to exist.
                object objNcfiles = keySysConfig.GetValue("NcFiles");
                OpenNETCF.Win32.RegistryKey keyFTPD =
                    OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(szRegTemp, true);
                // Unlike the RegKey setters, the handle returned by CreateSubKey is used directly.
                if (keyFTPD == null)
                {
                    // if key not exists, create it
                    keyFTPD = OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey(szRegTemp);
                }
                // Turns the server on with authentication required and with anonymous login and
                // anonymous upload both off.
                keyFTPD.SetValue("IsEnabled", 1);
                keyFTPD.SetValue("UseAuthentication", 1);
                keyFTPD.SetValue("AllowAnonymous", 0);
                keyFTPD.SetValue("AllowAnonymousUpload", 0);
                // in RD mode the default directory is left as it is
                if (RD.isRdMode == false)
                {
                    keyFTPD.SetValue("DefaultDir", objNcfiles);// Only default directory
                }
                // DefaultDir is read back rather than taken from objNcfiles, so DefaultPath also
                // reflects the existing value when the write above was skipped.
                object o = keyFTPD.GetValue("DefaultDir");
                m_szDefaultPath = Convert.ToString(o);
            }
        }

        /// <summary>
        /// Touch 相关的函数
        /// </summary>
        public class Touch
        {
            public const uint COM1 = 1;
            public const uint COM4 = 4;
            public const uint PM9000 = 1;
            public const uint PM6000 = 3;

            #region Constant variable for modify driver directly
            /// <summary>
            /// The Dmc9x00, TouchKit1 and PMSer driver entries are subkeys of Drivers\BuiltIn under
            /// HKLM; the value names below are written into those subkeys.
            /// </summary>
            private const string REG_BUILDIN_PATH = "Drivers\\BuiltIn";
            private const string REG_DMC9X00_PATH = "Dmc9x00";
            private const string REG_INDEX = "Index";
            private const string REG_DLL = "Dll";
            private const string REG_PREFIX = "Prefix";
            private const string REG_ORDER = "Order";
            private const string REG_PORT = "Port";
            private const string REG_PMODE = "pmode";
            private const string REG_CAX1 = "cax1";
            private const string REG_CAY1 = "cay1";
            private const string REG_CAX2 = "cax2";
            private const string REG_CAY2 = "cay2";

            /// <summary>
            /// TouchKit settings live under Drivers\TouchKit, apart from its BuiltIn entry
            /// TouchKit1.
            /// </summary>
            private const string REG_DRIVERS_PATH = "Drivers";
            private const string REG_TOUCHKIT_PATH = "TouchKit";
            private const string REG_TOUCHKIT1_PATH = "TouchKit1";
            private const string REG_RBSIZE = "RBSIZE";
            private const string REG_RBTIME = "RBTIME";
            private const string REG_FLAGS = "FLAGS";
            private const string REG_ZFILTERTHRESHOLD = "ZFilterThreshold";
            private const string REG_ZFILTERBOUND = "ZFilterBound";
            private const string REG_SOUNDTYPE = "SoundType";
            private const string REG_CONTEXT = "Context";

            private const string REG_PMSer_PATH = "PMSer";
            private const string REG_PMSer_PROTOCOL = "Protocol";
            private const string REG_PMSer_BAUDRATE = "Baudrate";
            private const string REG_PMSer_MINADX = "MinADX";
            private const string REG_PMSer_MINADY = "MinADY";
            private const string REG_PMSer_MAXADX = "MaxADX";
            private const string REG_PMSer_MAXADY = "MaxADY";
            #endregion

            public static void ModifyTouchDriverSetting()
            {
            }

            /// <summary>
            /// Acts only when WinOS.Ver is CE7 or later, and writes Disabled under HKCU
            /// ControlPanel\SIP as 0 for true and 1 for false; if the key is missing, nothing is
            /// created.
            /// </summary>
            public static void SetCE7_SIP_Auto(bool bEnabled)
            {
                if (WinOS.Ver >= WinOS.CE7)
                {
                    OpenNETCF.Win32.RegistryKey SIP_Key =
                        OpenNETCF.Win32.Registry.CurrentUser.OpenSubKey("ControlPanel\\SIP", true);
                    if (SIP_Key != null)
                        SIP_Key.SetValue("Disabled", bEnabled ? 0 : 1);
                }
            }

            /// <summary>
            /// Looks for a Dll value under TouchKit1, Dmc9x00 and PMSer in Drivers\BuiltIn; a
            /// missing key leaves its variable null, and false is returned only when all the
            /// collected variables are null.
            /// </summary>
            public static bool isExist()
            {
                OpenNETCF.Win32.RegistryKey key_Built_In;
                object objDmc9x00 = null;
                object objPMSer = null;
                object objTouchKit = null;

                key_Built_In = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(
                    REG_BUILDIN_PATH + "\\" + REG_TOUCHKIT1_PATH, true);
                if (key_Built_In != null)
                {
                    objDmc9x00 = key_Built_In.GetValue(REG_DLL);
                }

                key_Built_In = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(
                    REG_BUILDIN_PATH + "\\" + REG_DMC9X00_PATH, true);
                if (key_Built_In != null)
                {
                    objPMSer = key_Built_In.GetValue(REG_DLL);
                }

                key_Built_In = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(
                    REG_BUILDIN_PATH + "\\" + REG_PMSer_PATH, true);
                if (key_Built_In != null)
                {
                    objPMSer = key_Built_In.GetValue(REG_DLL);
                }

                if (objPMSer == null && objDmc9x00 == null && objTouchKit == null)
                {
                    // In CE5.0 Build-in registry does not contain touch driver
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Switches touch input to the Dmc9x00 entry: TouchKit1 is disabled first, then an
            /// existing Dmc9x00 key is re-enabled with Port 1, or a missing one is created and
            /// filled.
            /// </summary>
            public static void Add_Dmc9x00()
            {
                Remove_TouchKit();

                OpenNETCF.Win32.RegistryKey key_Driver;
                // Drivers\BuiltIn is dereferenced without a null check, so it has to exist.
                OpenNETCF.Win32.RegistryKey key_Built_In =
                    OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(
                    REG_BUILDIN_PATH, true);

                // The presence of the key alone counts as installed; Remove_Dmc9x00 leaves the key
                // in place with Port 0, so after a removal this branch re-enables it.
                key_Driver = key_Built_In.OpenSubKey(REG_DMC9X00_PATH, true);
                if (key_Driver != null)
                {
                    // If the dmc9x00 exist(the Port of driver is 0)
                    // then don't create again, just modify Port value as 1 and return
                    key_Driver.SetValue(REG_PORT, 1);
                    key_Driver.Flush();
                    key_Built_In.Flush();
                    key_Driver.Close();
                    key_Built_In.Close();
                    return;
                }

                // If the driver non-existed, create a new one
                if (key_Driver == null)
                {
                    key_Driver = key_Built_In.CreateSubKey(REG_DMC9X00_PATH);
                }

                // Each value is written only when it is missing or different, so an Index of 7
                // becomes 8 while an Index of 8 is left alone; Convert.ToInt32 throws on a stored
                // string that isn't numeric.
                object objIndex = key_Driver.GetValue(REG_INDEX);
                if ((objIndex == null) || (Convert.ToInt32(objIndex) != 8))
                {
                    key_Driver.SetValue(REG_INDEX, 8);
                }

                objIndex = key_Driver.GetValue(REG_DLL);
                if ((objIndex == null) || Convert.ToString(objIndex) != "dmc9x00.dll")
                {
                    key_Driver.SetValue(REG_DLL, "dmc9x00.dll");
                }

                objIndex = key_Driver.GetValue(REG_PREFIX);
                if ((objIndex == null) || Convert.ToString(objIndex) != "SRM")
                {
                    key_Driver.SetValue(REG_PREFIX, "SRM");
                }

                objIndex = key_Driver.GetValue(REG_ORDER);
                if ((objIndex == null) || Convert.ToInt32(objIndex) != 4)
                {
                    key_Driver.SetValue(REG_ORDER, 4);
                }

                objIndex = key_Driver.GetValue(REG_PORT);
                if ((objIndex == null) || Convert.ToInt32(objIndex) != 1)
                {
                    key_Driver.SetValue(REG_PORT, 1);
                }

                objIndex = key_Driver.GetValue(REG_PMODE);
                if ((objIndex == null) || Convert.ToInt32(objIndex) != 1)
                {
                    key_Driver.SetValue(REG_PMODE, 1);
                }

                // The four ca values are fixed constants written as they stand, with the same
                // compare-then-write check.
                objIndex = key_Driver.GetValue(REG_CAX1);
                if ((objIndex == null) || Convert.ToInt32(objIndex) != 4672)
                {
                    key_Driver.SetValue(REG_CAX1, 4672);
                }

                objIndex = key_Driver.GetValue(REG_CAY1);
                if ((objIndex == null) || Convert.ToInt32(objIndex) != 11344)
                {
                    key_Driver.SetValue(REG_CAY1, 11344);
                }

                objIndex = key_Driver.GetValue(REG_CAX2);
                if ((objIndex == null) || Convert.ToInt32(objIndex) != 55984)
                {
                    key_Driver.SetValue(REG_CAX2, 55984);
                }

                objIndex = key_Driver.GetValue(REG_CAY2);
                if ((objIndex == null) || Convert.ToInt32(objIndex) != 58016)
                {
                    key_Driver.SetValue(REG_CAY2, 58016);
                }

                // Flushing before Close commits the writes; the driver key is flushed before its
                // parent BuiltIn.
                key_Driver.Flush();
                key_Built_In.Flush();
                key_Driver.Close();
                key_Built_In.Close();
            }

            /// <summary>
            /// Enables TouchKit. On CE6 and later the PMSer entry is disabled first, and on older
            /// versions Dmc9x00. An existing TouchKit1 key with a Dll value only gets Context set
            /// back to 1. Otherwise the Drivers\TouchKit settings are written and the TouchKit1
            /// entry is created or completed.
            /// </summary>
            public static void Add_TouchKit()
            {
                if (WinOS.Ver >= WinOS.CE6)
                {
                    Remove_PMSer();
                }
                else
                {
                    Remove_Dmc9x00();
                }

                OpenNETCF.Win32.RegistryKey key_Driver;
                OpenNETCF.Win32.RegistryKey key_Built_In =
                    OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(
                    REG_BUILDIN_PATH, true);

                OpenNETCF.Win32.RegistryKey key_TouchKit1;

                key_TouchKit1 = key_Built_In.OpenSubKey(REG_TOUCHKIT1_PATH, true);

                // A Dll value, not just the key, marks an installed entry; a TouchKit1 key without
                // Dll falls through, and the open handle is reused below to fill it in.
                object objDLLName = key_TouchKit1 != null ? key_TouchKit1.GetValue(REG_DLL) : null;
                if (key_TouchKit1 != null && objDLLName != null)
                {
                    // Context 1 re-enables the entry that Remove_TouchKit set to 0.
                    key_TouchKit1.SetValue(REG_CONTEXT, 1);
                    key_TouchKit1.Flush();
                    key_Built_In.Flush();
                    key_TouchKit1.Close();
                    key_Built_In.Close();
                    return;
                }

                OpenNETCF.Win32.RegistryKey key_TouchKit;
                // Drivers is dereferenced without a null check; its TouchKit subkey is created
                // when absent.
                OpenNETCF.Win32.RegistryKey key_Drivers =
                    OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(
                    REG_DRIVERS_PATH, true);

                key_TouchKit = key_Drivers.OpenSubKey(REG_TOUCHKIT_PATH, true);
                if (key_TouchKit == null)
                {
                    key_TouchKit = key_Drivers.CreateSubKey(REG_TOUCHKIT_PATH);
                }

                // RBSIZE, RBTIME, FLAGS, the two ZFilter values and SoundType get fixed numbers,
                // each written only when missing or different; objDLLName is reused as the holder
                // for every value read.
                objDLLName = key_TouchKit.GetValue(REG_RBSIZE);
                if ((objDLLName == null) || (Convert.ToInt32(objDLLName) != 2048))
                {
                    key_TouchKit.SetValue(REG_RBSIZE, 2048);
                }

                objDLLName = key_TouchKit.GetValue(REG_RBTIME);
                if ((objDLLName == null) || (Convert.ToInt32(objDLLName) != 10000000))
                {
                    key_TouchKit.SetValue(REG_RBTIME, 10000000);
                }

                objDLLName = key_TouchKit.GetValue(REG_FLAGS);
                if ((objDLLName == null) || (Convert.ToInt32(objDLLName) != 1))
                {
                    key_TouchKit.SetValue(REG_FLAGS, 1);
                }

                objDLLName = key_TouchKit.GetValue(REG_ZFILTERTHRESHOLD);
                if ((objDLLName == null) || (Convert.ToInt32(objDLLName) != 2048))
                {
                    key_TouchKit.SetValue(REG_ZFILTERTHRESHOLD, 2048);
                }

                objDLLName = key_TouchKit.GetValue(REG_ZFILTERBOUND);
                if ((objDLLName == null) || (Convert.ToInt32(objDLLName) != 1048577))
                {
                    key_TouchKit.SetValue(REG_ZFILTERBOUND, 1048577);
                }

                objDLLName = key_TouchKit.GetValue(REG_SOUNDTYPE);
                if ((objDLLName == null) || (Convert.ToInt32(objDLLName) != 0))
                {
                    key_TouchKit.SetValue(REG_SOUNDTYPE, 0);
                }

                // Drivers and TouchKit are closed here, but key_Built_In stays open because
                // TouchKit1 is created or completed under it next.
                key_Drivers.Flush();
                key_TouchKit.Flush();
                key_Drivers.Close();
                key_TouchKit.Close();

                // create driver
                if (key_TouchKit1 == null)
                {
                    // if key not exists, create it
                    key_TouchKit1 = key_Built_In.CreateSubKey(REG_TOUCHKIT1_PATH);
                }

                // At this point key_TouchKit1 is either the Dll-less key opened above or a new
                // one, so every value is checked.
                objDLLName = key_TouchKit1.GetValue(REG_DLL);
                if ((objDLLName == null) || Convert.ToString(objDLLName) != "TouchKit.dll")
                {
                    key_TouchKit1.SetValue(REG_DLL, "TouchKit.dll");
                }

                objDLLName = key_TouchKit1.GetValue(REG_ORDER);
                if ((objDLLName == null) || Convert.ToInt32(objDLLName) != 1)
                {
                    key_TouchKit1.SetValue(REG_ORDER, 1);
                }

                objDLLName = key_TouchKit1.GetValue(REG_PREFIX);
                if ((objDLLName == null) || Convert.ToString(objDLLName) != "TKT")
                {
                    key_TouchKit1.SetValue(REG_PREFIX, "TKT");
                }

                objDLLName = key_TouchKit1.GetValue(REG_INDEX);
                if ((objDLLName == null) || Convert.ToInt32(objDLLName) != 1)
                {
                    key_TouchKit1.SetValue(REG_INDEX, 1);
                }

                // Context 1 marks the entry enabled, matching the re-enable branch above.
                objDLLName = key_TouchKit1.GetValue(REG_CONTEXT);
                if ((objDLLName == null) || Convert.ToInt32(objDLLName) != 1)
                {
                    key_TouchKit1.SetValue(REG_CONTEXT, 1);
                }

                key_Built_In.Flush();
                key_TouchKit1.Flush();
                key_Built_In.Close();
                key_TouchKit1.Close();
            }

            /// <summary>
            /// Enables PMSer on ComPort with Protocol after disabling TouchKit1. An existing PMSer
            /// key with a Dll value only gets Port and pmode rewritten. Otherwise the key is
            /// created or completed with fixed Index, Dll, Prefix, Order, baud rate and range
            /// values.
            /// </summary>
            public static void Add_PMSer(uint ComPort, uint Protocol)
            {
                Remove_TouchKit();

                OpenNETCF.Win32.RegistryKey key_Driver;
                OpenNETCF.Win32.RegistryKey key_Built_In =
                    OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(
                    REG_BUILDIN_PATH, true);

                key_Driver = key_Built_In.OpenSubKey(REG_PMSer_PATH, true);
                // As in Add_TouchKit, only a key that already has a Dll value takes the short
                // path.
                object objIndex = key_Driver != null ? key_Driver.GetValue(REG_DLL) : null;
                if (key_Driver != null && objIndex != null)
                {
                    // Port and pmode are written as the uint arguments; this is also how a port
                    // zeroed by Remove_PMSer is restored.
                    key_Driver.SetValue(REG_PORT, ComPort);
                    key_Driver.SetValue(REG_PMODE, Protocol);
                    key_Driver.Flush();
                    key_Built_In.Flush();
                    key_Driver.Close();
                    key_Built_In.Close();
                    return;
                }

                if (key_Driver == null)
                {
                    key_Driver = key_Built_In.CreateSubKey(REG_PMSer_PATH);
                }

                objIndex = key_Driver.GetValue(REG_INDEX);
                if ((objIndex == null) || (Convert.ToInt32(objIndex) != 2))
                {
                    key_Driver.SetValue(REG_INDEX, 2);
                }

                objIndex = key_Driver.GetValue(REG_DLL);
                if ((objIndex == null) || Convert.ToString(objIndex) != "pmser.dll")
                {
                    key_Driver.SetValue(REG_DLL, "pmser.dll");
                }

                objIndex = key_Driver.GetValue(REG_PREFIX);
                if ((objIndex == null) || Convert.ToString(objIndex) != "PMT")
                {
                    key_Driver.SetValue(REG_PREFIX, "PMT");
                }

                objIndex = key_Driver.GetValue(REG_ORDER);
                if ((objIndex == null) || (Convert.ToInt32(objIndex) != 3))
                {
                    key_Driver.SetValue(REG_ORDER, 3);
                }

                objIndex = key_Driver.GetValue(REG_PORT);
                // The int from Convert.ToInt32 and the uint ComPort are both widened to long for
                // the comparison, so a stored 4 equals ComPort 4 and no write happens.
                if ((objIndex == null) || Convert.ToInt32(objIndex) != ComPort)
                {
                    key_Driver.SetValue(REG_PORT, ComPort);
                }

                objIndex = key_Driver.GetValue(REG_PMSer_PROTOCOL);
                if ((objIndex == null) || Convert.ToInt32(objIndex) != Protocol)
                {
                    key_Driver.SetValue(REG_PMODE, Protocol);
                }

                objIndex = key_Driver.GetValue(REG_PMSer_BAUDRATE);
                // Baud rate 19200 and the MinAD and MaxAD values are fixed constants, each written
                // only when missing or different.
                if ((objIndex == null) || (Convert.ToInt32(objIndex) != 19200))
                {
                    key_Driver.SetValue(REG_PMSer_BAUDRATE, 19200);
                }

                objIndex = key_Driver.GetValue(REG_PMSer_MINADX);
                if ((objIndex == null) || (Convert.ToInt32(objIndex) != 51))
                {
                    key_Driver.SetValue(REG_PMSer_MINADX, 51);
                }

                objIndex = key_Driver.GetValue(REG_PMSer_MINADY);
                if ((objIndex == null) || (Convert.ToInt32(objIndex) != 103))
                {
                    key_Driver.SetValue(REG_PMSer_MINADY, 103);
                }

                objIndex = key_Driver.GetValue(REG_PMSer_MAXADX);
                if ((objIndex == null) || (Convert.ToInt32(objIndex) != 888))
                {
                    key_Driver.SetValue(REG_PMSer_MAXADX, 888);
                }

                objIndex = key_Driver.GetValue(REG_PMSer_MAXADY);
                if ((objIndex == null) || (Convert.ToInt32(objIndex) != 937))
                {
                    key_Driver.SetValue(REG_PMSer_MAXADY, 937);
                }

                key_Driver.Flush();
                key_Built_In.Flush();
                key_Driver.Close();
                key_Built_In.Close();
            }

            /// <summary>
            /// Disables rather than deletes: Port 0 is written on an existing Dmc9x00 key, which
            /// keeps its other values for a later Add_Dmc9x00; a missing key only means BuiltIn is
            /// opened and closed.
            /// </summary>
            public static void Remove_Dmc9x00()
            {
                OpenNETCF.Win32.RegistryKey key_Driver;
                OpenNETCF.Win32.RegistryKey key_Built_In =
                    OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(
                    REG_BUILDIN_PATH, true);

                key_Driver = key_Built_In.OpenSubKey(REG_DMC9X00_PATH, true);
                if (key_Driver != null)
                {
                    key_Driver.SetValue(REG_PORT, 0);
                    key_Driver.Flush();
                    key_Built_In.Flush();
                    key_Driver.Close();
                }

                // BuiltIn is closed on both paths, and the driver key only when it was opened.
                key_Built_In.Close();
            }

            /// <summary>
            /// Disables TouchKit1 by writing Context 0 and keeps the entry, so Add_TouchKit can
            /// re-enable it by setting Context back to 1.
            /// </summary>
            public static void Remove_TouchKit()
            {
                OpenNETCF.Win32.RegistryKey key_Built_In =
                    OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(
                    REG_BUILDIN_PATH, true);

                OpenNETCF.Win32.RegistryKey key_TouchKit =
                    key_Built_In.OpenSubKey(REG_TOUCHKIT1_PATH, true);

                if (key_TouchKit != null)
                {
                    key_TouchKit.SetValue(REG_CONTEXT, 0);
                    key_TouchKit.Flush();
                    key_Built_In.Flush();
                    key_TouchKit.Close();
                }

                key_Built_In.Close();
            }

            /// <summary>
            /// Same Port 0 disabling as Remove_Dmc9x00, applied to the PMSer entry; Add_PMSer later
            /// writes the requested ComPort back.
            /// </summary>
            public static void Remove_PMSer()
            {
                OpenNETCF.Win32.RegistryKey key_Driver;
                OpenNETCF.Win32.RegistryKey key_Built_In =
                    OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(
                    REG_BUILDIN_PATH, true);

                key_Driver = key_Built_In.OpenSubKey(REG_PMSer_PATH, true);
                if (key_Driver != null)
                {
                    key_Driver.SetValue(REG_PORT, 0);
                    key_Driver.Flush();
                    key_Built_In.Flush();
                    key_Driver.Close();
                }

                key_Built_In.Close();
            }
        }
    }
}
