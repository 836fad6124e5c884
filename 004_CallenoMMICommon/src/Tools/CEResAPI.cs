/*
 * Copies font files into the system font folder and registers them with the OS. LoadFontFiles
 * drives the work: for each missing font it first grows the memory division through
 * AddRamDiskSpace by that file's size, then copies it, adds the font resource and broadcasts a
 * font change.
 */
using System;

namespace Calleno.MMICommon.Tools
{
    public class CEResAPI
    {

        /// <summary>
        /// Reads the current division, adds MoreSpace bytes to its total size and writes the result
        /// back in pages. For example, 1000 pages of 4096 bytes plus 8192 gives 4104192, which is
        /// set as 1002 pages.
        /// </summary>
        public static void AddRamDiskSpace(int MoreSpace)
        {
            int FontSpace = 0;
            int TotalsMenoryPage = 0;
            int CurrentMemoryPage = 0;
            int MemoryPageSize = 0;
                        

            //1. Get System Memory Division.

            WinApi.GetSystemMemoryDivision(ref TotalsMenoryPage, ref CurrentMemoryPage, ref MemoryPageSize);


            //2. Set it

            FontSpace = TotalsMenoryPage * MemoryPageSize + MoreSpace;

            // If MoreSpace is negative and larger than the current size, the total would be
            // negative, so it is clamped to zero.
            if (FontSpace < 0)
            {
                FontSpace = 0;
            }

            try
            {
                // Integer division drops any partial page. Any failure here is swallowed,
                // including a zero page size.
                WinApi.SetSystemMemoryDivision(FontSpace / MemoryPageSize);
            }
            catch (Exception)
            {
            }
            

        }

        public static void LoadFontFiles(string FilePath)
        {
            //Check file exist
            if (System.IO.Directory.Exists(FilePath)
                && Str.NotEqu(FilePath, MMIConfig.SysFontPath))
            {
                string szFilter = MMIConfig.FontFilesFilter;

                // Each ';'-separated pattern is searched on its own, so a file matching two
                // patterns is handled twice.
                string[] FilterSplite = szFilter.Split(new char[]{';'});

                System.IO.DirectoryInfo FilterDir = new System.IO.DirectoryInfo(FilePath);

                for (int i = 0 ; i < FilterSplite.Length ; i++)
                {
                    string szTemp = FilterSplite[i];

                    foreach (System.IO.FileInfo f in FilterDir.GetFiles(szTemp))
                    {
                        //1. Copy Font files  f.Name IS the FontName.

                        try
                        {
                            // A font that already exists is neither copied nor given extra space,
                            // but it is still registered below. Copy errors are ignored.
                            if (!System.IO.File.Exists(MMIConfig.SysFontPath + "\\" + f.Name))
                            {
                                //1.1 Set Font Space 

                                AddRamDiskSpace((int)f.Length);

                                //1.2 When Font not exist, Copy to It.

                                System.IO.File.Copy(FilePath + "\\" + f.Name, MMIConfig.SysFontPath + "\\" + f.Name);
                                
                            }

                            
                        }
                        catch (Exception)
                        {
                        }
                        

                        //2. Add Font To System.
                        WinApi.AddFontResource(MMIConfig.SysFontPath + "\\" + f.Name);

                        // HWND_BROADCAST, WM_FONTCHANGE
                        WinApi.SendMessage(new IntPtr(0xFFFF),
                                            0x001D, 
                                            IntPtr.Zero, 
                                            IntPtr.Zero); //Broadcast Font

                    }
                }

                
            }
            
        }
    }
}
