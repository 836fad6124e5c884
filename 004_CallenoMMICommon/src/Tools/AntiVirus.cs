/*
 * When a CRC-check log exists on DiskC, deletes it and sets PLC S-bit 0x61 to 0xff.
 */
using System.IO;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
namespace Calleno.MMICommon.Tools
{
    public class AntiVirus
    {
        // Methods
        public static void SystemCRCCheck()
        {
            if (File.Exists("\\DiskC\\CRC_Chk.log"))
            {
                Disk.File.CheckAndRemove("\\DiskC\\CRC_Chk.log");
                PLC.SBit[0x61] = 0xff;
            }
        }
    }
}
