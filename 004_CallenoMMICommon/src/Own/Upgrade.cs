using System.IO;

namespace Calleno.MMICommon.Install_Backup
{
    /// <summary>
    /// After a system image has been written, \DiskC\Reboot.img marks that the controller must
    /// restart once more to finish the upgrade.
    /// </summary>
    public static class Upgrade
    {
        public const string RebootFlag = @"\DiskC\Reboot.img";

        public static bool NeedReboot()
        {
            return File.Exists(RebootFlag);
        }

        /// <summary>Clears the flag and restarts when an image upgrade is pending.</summary>
        public static void CheckFlagAndReboot()
        {
            if (!NeedReboot())
                return;
            File.Delete(RebootFlag);
            Platform.SoftReboot();
        }

        /// <summary>Removes the system-backup archives a finished backup or restore left behind.</summary>
        public static void SB()
        {
            Install_Backup.SB.CheckAndRemoveRedundantFile();
        }

        public static void ShowRestartDialog()
        {
            frmReboot rf = new frmReboot();
            rf.TopMost = true;
            rf.Show();
        }
    }
}
