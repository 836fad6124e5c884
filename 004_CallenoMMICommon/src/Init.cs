/*
 * Prepares the MMI at startup in four phases and keeps the maker resource tree in order.
 * MMI_Phase1 sets the locale and resource roots, loads configuration and limits, and computes
 * layout stretch factors. It also installs fonts, creates the NC folder and performs device setup.
 * Later phases run the CRC check, initialise the IO scan and finally enable CNC events, which
 * phase 1 only initialises. DelStdFilesInOCRes removes maker files that duplicate standard
 * resource files, but only when one of three marker images exists, and WriteRegInfo records the
 * product version in the registry.
 */
using System;
using Calleno.OpenCNC;
using OpenNETCF.Win32;
using Calleno.MMICommon.Tools;
using static Calleno.MMICommon.Tools.CE;
using static Calleno.MMICommon.Tools.Disk;
using System.Collections.Generic;
using Calleno.MMICommon.Install_Backup;

namespace Calleno.MMICommon
{
    public class Init
    {
        /// <summary>
        /// For wince5/7 sharing MMI.
        /// Delete file/dir from other wince_ver.
        /// </summary>
        public static void DelStdFilesInOCRes()
        {
            if (NeedToBackupStdFile())
            {
                SB.WriteMsg("MMI: DelStdFilesInOCRes");
                DelStdFile(Paths.Res.Maker.Root);
            }
        }

        /// <summary>
        /// Create directory for OCRes structure.
        /// </summary>
        public static void CreateOCResStructure()
        {
            string commonDir = Paths.Res.Maker.Common;
            Dir.CheckAndCreate(commonDir);
            Dir.CheckAndCreate(commonDir + "\\AppData");
            Dir.CheckAndCreate(commonDir + "\\CustomFenu");
            Dir.CheckAndCreate(commonDir + "\\CustomFenu\\ModifyFenu");
            Dir.CheckAndCreate(commonDir + "\\CustomFenu\\AttachFenu");
            Dir.CheckAndCreate(commonDir + "\\Schema");
            Dir.CheckAndCreate(commonDir + "\\CanCycle");
            Dir.CheckAndCreate(commonDir + "\\Image");
        }

        /// <summary>
        /// Shared CanCycleUtil instance, created in phase 1 after limit values are read.
        /// </summary>
        public static CanCycleUtil m_CanCycle;
        public static void MMI_Phase1()
        {            
            CncEvent.Init();

            // Language Initialization
            ResMap.Locale = Machine.Param.Language;

            List<string> roots = Paths.Res.ListRes;
            // Resource roots are added from the last listed to the first.
            for (int i = roots.Count - 1; i >= 0; i--) ResMap.AddRes(roots[i]);

            Upgrade.CheckFlagAndReboot();
            MMIConfig.Init();
            Machine.Limit.GetLimitValue();
            m_CanCycle = new CanCycleUtil();
            MMIConfig.ConfigInfo.Init(Paths.Res.Maker.Root + @"\Common\ConfigInfo.xml");
            ResolutionConfig();
            LoadCEResource();
            CheckAndBuildNcFiles();
            ProtectedKavoVirus();
            SIPKeyBoard.Initial();
            /* Init Function*/
            RegKey.Initial();
            FTP.ConfigServer();
            Upgrade.SB();
            // Leftover upgrade archives in \DiskC are deleted after Upgrade.SB() has run.
            File.DeletePattern(@"\DiskC", "package_*.zip");
            File.DeletePattern(@"\DiskC", "*SB_*.zip");
            
            Touch.Initial();

            // Serial servo setup runs only on machines flagged for it.
            if (Machine.isSerialServo)
            {
                Machine.SerialServo.Initialize();
            }
        }
        public static void MMI_Phase2()
        {
            AntiVirus.SystemCRCCheck();
            RegKey.StatusDaylightSaving(false);
        }
        public static void MMI_Phase3()
        {
            Platform.IOScan.Init();
        }
        public static void MMI_Phase4()
        {
            CncEvent.Enable();
        }

        public static void WriteRegInfo()
        {
            // When this subkey is missing, nothing is written.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\Calleno\OpenCNC\CNC", true);

            if (regKey != null)
            {
                String sProductVersion = "ProductVerValue";

                // The ProductVerValue resource string is used when present; Ver.Client() is used
                // only when the lookup returns null.
                if (ResMap.Lookup(sProductVersion) != null)
                {
                    regKey.SetValue("ProductVersion", ResMap.Lookup(sProductVersion));
                }
                else
                {
                    regKey.SetValue("ProductVersion", Ver.Client());
                }
                regKey.Flush();
                regKey.Close();
            }
            
        }

        private static bool NeedToBackupStdFile()
        {
            string commonDir = Paths.Res.Maker.Common;
            // Any one of these three files in Common\Image is enough to trigger the cleanup.
            if (System.IO.File.Exists(commonDir + "\\Image\\file.bbs")
             || System.IO.File.Exists(commonDir + "\\Image\\anticlockwise.bmp")
             || System.IO.File.Exists(commonDir + "\\Image\\anticlockwise.jpg"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Del redundant data.
        /// ex: /Common/Image/xx.bmp
        /// </summary>        
        private static void DelStdFile(string delDir)
        {
            // Recursion reaches every level below delDir, but only files inside subdirectories are
            // checked. A file is deleted only when getStdFilename finds a matching standard file,
            // because an empty result fails File.Exists.
            string[] dirs = System.IO.Directory.GetDirectories(delDir);

            foreach (string dir in dirs)
            {
                string[] files = System.IO.Directory.GetFiles(dir);

                foreach (string file in files)
                {
                    if (System.IO.File.Exists(getStdFilename(file)))
                    {
                        File.CheckAndRemove(file);
                    }
                }
                DelStdFile(dir);
            }
            // Runs at the end of every recursive call, not only the top one.
            File.CheckAndRemove(ResMap.CommonDirectory + "\\Image\\antiClock.jpg");
        }
        /// <summary>
        /// Find the filename in std folder.
        /// ex: ../OpenCNC3/OpenCNC/Common/Image/xx.bmp
        /// ret ../OpenCNC2/OpenCNC/Common/Image/xx.jpg
        ///  or ../OpenCNC2/OpenCNC/Common/Image/xx.bmp
        /// </summary>        
        private static string getStdFilename(string filenameInOCRes)
        {
            // Strips the maker root prefix and tries the remainder under each standard root in
            // turn. With maker root \M, the file \M\Common\Image\a.jpg becomes
            // \Common\Image\a.jpg, which is checked as \S\Common\Image\a.jpg under root \S and
            // then as \S\Common\Image\a.bmp. Returns empty when nothing matches.
            string subFilename = filenameInOCRes.Substring(Paths.Res.Maker.Root.Length);
            for (int i = 0; i < Paths.Res.Std.Roots.Count; i++)
            {
                string stdFile = Paths.Res.Std.Roots[i] + subFilename;
                if (System.IO.File.Exists(stdFile)) return stdFile;

                if ((stdFile.ToUpper().IndexOf("\\COMMON\\IMAGE\\") > 0) && (File.ExtEqu(stdFile, ".JPG")))
                {
                    stdFile = stdFile.Substring(0, stdFile.Length - 4) + ".bmp";
                    if (System.IO.File.Exists(stdFile)) return stdFile;
                }
            }

            return "";
        }

        private static void ResolutionConfig()
        {
            // Resolution configuration
            MMIConfig.LayoutHStretch = Machine.Param.ScrResolutionWidth / 800.0;
            MMIConfig.LayoutVStretch = Machine.Param.ScrResolutionHeight / 600.0;
            MMIConfig.FontStretch = Math.Min((Machine.Param.ScrResolutionWidth / 800.0f), (Machine.Param.ScrResolutionHeight / 600.0f));

            // On 800x480 panels the real screen size replaces the parameter values, giving 1.0
            // horizontally and 0.8 vertically, so the font uses 0.8.
            if (Platform.ScrResolution == Platform.EScrResolution.E800x480)
            {
                MMIConfig.LayoutHStretch = Platform.nScrWidth / 800.0;
                MMIConfig.LayoutVStretch = Platform.nScrHeight / 600.0;
                MMIConfig.FontStretch = Math.Min((Platform.nScrWidth / 800.0f), (Platform.nScrHeight / 600.0f));
            }

            CustomApi.PanelRectangle rect = CustomApi.GetPanelRectangle(Paths.Res.RePath(@"\Common\AppData\Backgnd.xml"), "Pan_BackBone");
            // The backbone panel from Backgnd.xml is compared with an 800x470 area and scaled by
            // the layout factors. ScreenStretch then takes the smaller factor so both directions
            // fit.
            MMIConfig.ScreenHStretch = rect.Width / 800.0 * MMIConfig.LayoutHStretch;
            MMIConfig.ScreenVStretch = rect.Height / 470.0 * MMIConfig.LayoutVStretch;
           
            MMIConfig.ScreenStretch = Math.Min(MMIConfig.ScreenHStretch, MMIConfig.ScreenVStretch);
        }

        private static void LoadCEResource()
        {
            CEResAPI.LoadFontFiles(MMIConfig.ExtFontFolder + "\\" + "Common");
            // The locale font folder is the last segment of LocaleDirectory, so \Res\Lang gives
            // Lang.
            string[] langCode = ResMap.LocaleDirectory.Split(new char[] { '\\' });
            CEResAPI.LoadFontFiles(MMIConfig.ExtFontFolder + "\\" + langCode[langCode.Length - 1]);

            string script = MMIConfig.SysFontPath + "\\" + MMIConfig.LocalFontFile + "," + MMIConfig.LocalFontType;
            // Links the local font file to the program font type in the system font link key
            // before the program font file is added.
            WriteRegistryKey(@"\Software\Microsoft\FontLink\SystemLink", MMIConfig.ProgFontType, script);

            WinApi.AddFontResource(MMIConfig.SysFontPath + "\\" + MMIConfig.ProgFontFile);
            // HWND_BROADCAST, WM_FONTCHANGE
            WinApi.SendMessage((IntPtr)0xFFFF, 0x1D, IntPtr.Zero, IntPtr.Zero);
        }
        private static void CheckAndBuildNcFiles()
        {
            // Check and create folders for NC files.
            try
            {
                Dir.CheckAndCreate(Paths.CncDir.NC);
            }
            catch (Exception oEx)
            {
                // A failure to create the NC folder is only reported, and startup continues.
                ShowMessageBox.Show(oEx.Message, ResMap.Lookup("MMI::FileMgr::Title"));
            }
        }
        private static void ProtectedKavoVirus()
        {
            // Prevent the virus "Kavo" from erasing /DiskC
            if (Paths.CncDir.NC.Split(@"\".ToCharArray()).Length < 1)
            {
                return;
            }
            // Takes the first folder of the NC path: \DiskC\NC splits into "", DiskC and NC,
            // giving \DiskC.
            string rootdir = @"\" + Paths.CncDir.NC.Split(@"\".ToCharArray())[1];
            try
            {
                // Each file name is deleted and then created as a directory, so a file with that
                // name cannot be written there. Any error is ignored.
                string filepath = rootdir + @"\AutoRun.inf";
                File.CheckAndRemove(filepath);
                Dir.CheckAndCreate(filepath);
                filepath = rootdir + @"\NTDELECT.COM";
                File.CheckAndRemove(filepath);
                Dir.CheckAndCreate(filepath);
            }
            catch { }
        }

        private static void WriteRegistryKey(String SubKey, String KeyName, String KeyValue)
        {
            RegistryKey sysFontKey = Registry.LocalMachine.OpenSubKey(SubKey, true);
            // A missing subkey makes OpenSubKey return null, and then nothing is written.
            if (sysFontKey == null) return;
            sysFontKey.SetValue(KeyName, KeyValue);
            sysFontKey.Flush();
            sysFontKey.Close();

        }
    }
}
