/*
 * Wraps Windows CE platform chores: a soft reboot, shell taskbar and clock settings in the
 * registry, an XML dump of selected registry trees, and FTP server setup. The RegKey setters share
 * one pattern: open the key for writing, create and reopen it if it is missing, then write a 1/0
 * DWORD. Any exception in that pattern is swallowed, so failures are silent. FTP.ConfigServer
 * writes the FTPD registry settings and caches the resulting DefaultDir in DefaultPath, which
 * stays empty until ConfigServer has run.
 */
using System;
using System.Collections.Generic;


using System.Runtime.InteropServices;    // for marshal

using System.Xml;
using Calleno.OpenCNC;

using Microsoft.Win32;

namespace Calleno.MMICommon.Tools
{
    public class CE
    {
        public static void SoftReboot()
        {
            Platform.SoftReboot();
        }

        public class RegKey
        {
            public static void Initial()
            {
                // Only the LX CPU type gets the taskbar changes; any other CPU leaves the registry
                // untouched.
                if (Platform.CPU == Platform.ECPUType.LX)
                {
                    StatusOnTop(false);
                    StatusAutoHide(true);
                }
            }

            public static XmlElement DumpCNC(XmlDocument TargetXML)
            {
                List<string> pathList = new List<string>();

                pathList.Add("init");
                pathList.Add(@"Software\Calleno");
                pathList.Add(@"System\CurrentControlSet\Control\Layouts\00000409\PS2_AT");  // 鍵盤驅動
                pathList.Add(@"Drivers\HID\LoadClients\Default\Default\1_6\Keyboard");  // 觸發型鍵盤驅動

                // The result is whatever DumpWindowsRegistry builds in TargetXML for the listed
                // paths, in list order.
                return OpenNETCF.Win32.Registry.DumpWindowsRegistry(TargetXML, pathList);
            }

            // set wince default setting
            public static void StatusOnTop(bool bEnable)
            {
                // The shell value is stored as a DWORD, so true becomes 1 and false becomes 0.
                int ToTop = (bEnable ? 1 : 0);
                try
                {
                    OpenNETCF.Win32.RegistryKey rk = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("software\\microsoft\\shell\\OnTop", true);
                    if (rk == null)
                    {
                        // The key returned by CreateSubKey is discarded and the key is reopened
                        // with write access; if it is still null, the value is skipped without
                        // error.
                        OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey("software\\microsoft\\shell\\OnTop");
                        rk = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("software\\microsoft\\shell\\OnTop", true);
                    }
                    if (rk != null)
                        rk.SetValue("Default", ToTop);
                }
                catch
                {
                }
            }


            // set wince default setting
            public static void StatusAutoHide(bool bEnable)
            {
                int ToAutoHide = (bEnable ? 1 : 0);
                try
                {
                    OpenNETCF.Win32.RegistryKey rk = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("software\\microsoft\\shell\\AutoHide", true);
                    if (rk == null)
                    {
                        OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey("software\\microsoft\\shell\\AutoHide");
                        rk = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("software\\microsoft\\shell\\AutoHide", true);
                    }
                    if (rk != null)
                        rk.SetValue("Default", ToAutoHide);
                }
                catch
                {
                }
            }

            // 開關 CE 的夏令時的提示
            public static void StatusDaylightSaving(bool bEnable)
            {
                int TAutoSwitch = (bEnable ? 1 : 0);
                string szPath = "software\\microsoft\\clock";
                try
                {
                    OpenNETCF.Win32.RegistryKey rk = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(szPath, true);
                    if (rk == null)
                    {
                        // Same create-then-reopen pattern as the shell setters, so a missing clock
                        // key is created before AutoDST is written.
                        OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey(szPath);
                        rk = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(szPath, true);
                    }
                    if (rk != null)
                        rk.SetValue("AutoDST", TAutoSwitch);
                }
                catch
                {
                }
            }
        }

        public class FTP
        {
            /// <summary>
            /// Empty until ConfigServer runs; DefaultPath returns this cached copy and does not
            /// read the registry.
            /// </summary>
            static string m_szDefaultPath = "";
            public static string DefaultPath
            {
                get
                {
                    return m_szDefaultPath;
                }
            }

            public static void ConfigServer()
            {
                // The disk ID picks the SystemConfig subkey that supplies the NC file folder; for
                // example, ID 2 reads SystemConfig\2.
                int nDiskNo = Machine.Param.Disk2_ID;
                string szConfigKeyPath = @"Software\Calleno\OpenCnc\Cnc\SystemConfig\" + nDiskNo.ToString();
                // Unlike the RegKey setters, this method has no try/catch, so registry errors
                // propagate to the caller.
                OpenNETCF.Win32.RegistryKey configKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(szConfigKeyPath, true);
                string szNcPath = (string)configKey.GetValue("NcFiles");
                OpenNETCF.Win32.RegistryKey ftpKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("Comm\\FTPD", true);
                if (ftpKey == null)
                {
                    ftpKey = OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey("Comm\\FTPD");
                }

                // Enables the server, requires login, and refuses anonymous login and anonymous
                // upload.
                ftpKey.SetValue("IsEnabled", 1);
                ftpKey.SetValue("UseAuthentication", 1);
                ftpKey.SetValue("AllowAnonymous", 0);
                ftpKey.SetValue("AllowAnonymousUpload", 0);

                // In RD mode the stored DefaultDir is left as it already was.
                if (!RD.isRdMode)
                {
                    ftpKey.SetValue("DefaultDir", szNcPath);
                }

                // Reading the value back makes DefaultPath match what is actually stored in either
                // mode; Convert.ToString turns a missing value into an empty string.
                object s = ftpKey.GetValue("DefaultDir");
                m_szDefaultPath = Convert.ToString(s);
            }
        }
    }
}
