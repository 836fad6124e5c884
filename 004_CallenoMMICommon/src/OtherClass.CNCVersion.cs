/*
 * Holds a four-part version number as a System.Version, built from a packed decimal integer, a
 * dotted string or an existing Version. Only the integer constructor sets the raw number returned
 * by Version; the other two leave it 0. ToString prints a revision from 1 to 26 as a letter after
 * the build part.
 */
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Describes a version number
    /// </summary>
    internal class CNCVersion
    {
        private System.Version m_Version;
        private int m_nVersion;

        public CNCVersion(int Ver)
        {
            m_nVersion = Ver;
            ConvertVer(Ver);
        }

        public CNCVersion(string Ver)
        {
            m_Version = new System.Version(Ver);
        }
        public CNCVersion(System.Version Ver)
        {
            m_Version = Ver;
        }

        /// <summary>
        /// CNC Version
        /// </summary>
        public int Version { get { return m_nVersion; } }
        public int MainVersion { get { return m_Version.Major; } }
        public int SubVersion { get { return m_Version.Minor; } }
        public int FixVersion { get { return m_Version.Build; } }
        public int BranchVersion { get { return m_Version.Revision; } }

        /// <summary>
        /// Splits the decimal digits by position: two for main, then three, three and the rest. For
        /// example, 1012003002 gives "10", "120", "030", "02", so the result is 10.120.30.2. Zero
        /// or negative input gives 0.0.0. A positive number with fewer than eight digits makes
        /// Substring throw.
        /// </summary>
        private void ConvertVer(int nVersionNumber)
        {
            int nMain = 0;
            int nSub = 0;
            int nFix = 0;
            int nBranch = 0;
            string strVersion = nVersionNumber.ToString();
            if (nVersionNumber > 0)
            {
                nMain = Utility.FastIntParse(strVersion.Substring(0, 2));
                nSub = Utility.FastIntParse(strVersion.Substring(2, 3));
                nFix = Utility.FastIntParse(strVersion.Substring(5, 3));
                nBranch = Utility.FastIntParse(strVersion.Substring(8));
            }

            // A zero branch builds a three-part Version, whose Revision is -1, so ToString prints
            // no letter suffix.
            if (nBranch == 0)
            {
                m_Version = new System.Version(nMain, nSub, nFix);
            }
            else
            {
                m_Version = new System.Version(nMain, nSub, nFix, nBranch);
            }
        }

        public override string ToString()
        {
            if (m_Version.Revision > 0 && m_Version.Revision <= 26)
            {
                String str = m_Version.ToString();
                String strBuildV = str.Substring(0, str.LastIndexOf("."));
                str = strBuildV + (char)('A' + m_Version.Revision - 1);
                return str;
            }
            else
            {
                return m_Version.ToString();
            }
        }
    }
}
