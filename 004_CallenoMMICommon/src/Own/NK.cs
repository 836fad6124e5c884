using System;
using System.IO;

namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// System images: files named NK_&lt;platform&gt;_&lt;version&gt;.bin (RD_... for the
    /// recovery image); the boot loader starts \DiskC\nk.bin.
    /// </summary>
    public static class NK
    {
        public const string Filter = "*.bin";
        public const string BootImage = @"\DiskC\nk.bin";

        public static bool IsSupportImage(string szFile)
        {
            string szName = Path.GetFileName(szFile);
            if (!Str.Equ(Path.GetExtension(szName), ".bin"))
                return false;
            string[] parts = Path.GetFileNameWithoutExtension(szName).Split('_');
            return parts.Length == 3 && (Str.Equ(parts[0], "NK") || Str.Equ(parts[0], "RD")) && parts[1].Length > 0 && parts[2].Length > 0;
        }

        /// <summary>Writes the image as the boot image (through a temporary file); false with ErrCode on failure.</summary>
        public static bool UpgradeImage(string szFile, ref string ErrCode)
        {
            if (!File.Exists(szFile) || !IsSupportImage(szFile))
            {
                ErrCode = "NotSupport";
                return false;
            }
            try
            {
                string szTmp = BootImage + ".tmp";
                File.Copy(szFile, szTmp, true);
                if (File.Exists(BootImage))
                    File.Delete(BootImage);
                File.Move(szTmp, BootImage);
            }
            catch (Exception ex)
            {
                ErrCode = ex.Message;
                return false;
            }
            return true;
        }
    }
}
