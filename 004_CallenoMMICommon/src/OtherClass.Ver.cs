/*
 * Gives the version strings of this client and of the CNC kernel. The client version is a fixed
 * packed number. The kernel version is read from Cnc.Version on the first Kernel() call and cached
 * for all later calls.
 */
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    public class Ver
    {
        private static CNCVersion m_Client = new CNCVersion(1011601608);
        private static CNCVersion m_Kernel = null;

        public static string Client()
        {
            return m_Client.ToString();
        }

        public static string Kernel()
        {
            if (m_Kernel == null)
            {
                GetVersionInfo();
            }
            return m_Kernel.ToString();
        }

        private static void GetVersionInfo()
        {
            TVersionInfo VersionInfo = Cnc.Version[(int)VersionInfoType.Software];
            // A zero private part makes a three-part version, so CNCVersion.ToString prints it
            // without a letter suffix.
            if (VersionInfo.nFilePrivatePart > 0)
            {
                m_Kernel = new CNCVersion(new Version((int)VersionInfo.nFileMajorPart,
                    (int)VersionInfo.nFileMinorPart,
                    (int)VersionInfo.nFileBuildPart,
                    (int)VersionInfo.nFilePrivatePart));
            }
            else
            {
                m_Kernel = new CNCVersion(new Version((int)VersionInfo.nFileMajorPart,
                    (int)VersionInfo.nFileMinorPart,
                    (int)VersionInfo.nFileBuildPart));
            }
        }
    }
}
