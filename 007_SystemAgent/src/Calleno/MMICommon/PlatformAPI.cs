/*
 * Binds native platform functions in SAPAP.dll and ties the library's init/uninit pair to the life
 * of one hidden object. The static field builds that object on first use of the class. Its
 * constructor calls PlatformAPIInit and records success, and its finalizer calls PlatformAPIUninit
 * only if the init had succeeded. Init does not initialise anything itself; it just reports that
 * recorded result.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Calleno.MMICommon
{
    class PlatformAPI
    {
        /// <summary>
        /// Entry points are bound by export ordinal, so each number must match the DLL's export
        /// table; the method names here are only the managed ones.
        /// </summary>
        [DllImport("SAPAP.dll", EntryPoint = "#1")]
        private static extern int PlatformAPIInit();

        [DllImport("SAPAP.dll", EntryPoint = "#2")]
        private static extern void PlatformAPIUninit();

        [DllImport("SAPAP.dll", EntryPoint = "#11")]
        public static extern EAPI_STATUS PlatformVersion(ref int nVersion);

        [DllImport("SAPAP.dll", EntryPoint = "#13", CharSet = CharSet.Unicode)]
        public static extern EAPI_STATUS GetBaseBoardID(StringBuilder lpBuffer, int nBufferLength, ref int nLengthRead);

        [DllImport("SAPAP.dll", EntryPoint = "#14", CharSet = CharSet.Unicode)]
        public static extern EAPI_STATUS GetExtentionBoardID(StringBuilder lpBuffer, int nBufferLength, ref int nLengthRead);

        [DllImport("SAPAP.dll", EntryPoint = "#53")]
        public static extern EAPI_STATUS Reboot();


        static PlatformAPIPowerLine m_PlatformAPIPowerLine = new PlatformAPIPowerLine();

        public static bool Init()
        {
            if (m_PlatformAPIPowerLine == null)
            {
                return false;
            }

            return m_PlatformAPIPowerLine.m_bPlatformAPIInit;
        }


        private class PlatformAPIPowerLine
        {
            internal bool m_bPlatformAPIInit = false;

            public PlatformAPIPowerLine()
            {
                // A return of 0 counts as success. Any other value leaves the flag false, and Init
                // then returns false.
                if (PlatformAPIInit() == 0)
                {
                    m_bPlatformAPIInit = true;
                }
            }

            ~PlatformAPIPowerLine()
            {
                if (m_bPlatformAPIInit == true)
                {
                    PlatformAPIUninit();
                    m_bPlatformAPIInit = false;
                }
            }
        }
    }
}
