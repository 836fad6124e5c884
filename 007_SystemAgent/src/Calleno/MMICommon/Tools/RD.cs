/*
 * Watches key presses for two fixed key sequences and runs an action when one completes: one
 * starts explorer.exe and the other calls Platform.SoftReboot. The static m_RD initializer runs
 * the constructor during type initialization, which fills m_CmdList before Key_StateMachine can
 * read it. Each key event is then fed to every CmdKeys entry in list order.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Calleno.MMICommon.Tools
{
    public class RD
    {
        static bool m_isRdMode = false;
        static RD m_RD = new RD();

        static List<CmdKeys> m_CmdList;

        public static bool isRdMode { get { return m_isRdMode; } }

        public static void Key_StateMachine(KeyEventArgs e)
        {
            int i = 0;
            while (i < m_CmdList.Count)
            {
                // Every matcher sees every key, so the two sequences track their progress
                // independently.
                CmdKeys cmd = m_CmdList[i++];
                cmd.StateMachine(e);
            }
        }

        public RD()
        {
            ReadRDMode();
            InitCmdKeys();
        }

        void ReadRDMode()
        {
        }

        void InitCmdKeys()
        {
            // The list is static, so the constructor replaces it each time an RD instance is
            // created.
            m_CmdList = new List<CmdKeys>();
            CmdKeys.Handler cmdhandler1 = new CmdKeys.Handler(Explorer);

            CmdKeys cmd = new CmdKeys(
                cmdhandler1, new Keys[] {
                Keys.Up,
                Keys.Up,
                Keys.Down,
                Keys.Down,
                Keys.Left,
                Keys.Right,
                Keys.Left,
                Keys.Right,
                Keys.Escape,
                Keys.Escape,
                Keys.Escape,
                Keys.Escape });

            m_CmdList.Add(cmd);

            CmdKeys.Handler cmdhandler2 = new CmdKeys.Handler(Platform.SoftReboot);

            cmd = new CmdKeys(
                cmdhandler2, new Keys[] {
                Keys.Up,
                Keys.Left,
                Keys.Down,
                Keys.Right,
                Keys.Up,
                Keys.Left,
                Keys.Down,
                Keys.Right,
                Keys.Escape,
                Keys.Escape,
                Keys.Escape,
                Keys.Escape });

            m_CmdList.Add(cmd);
        }

        void Explorer()
        {
            System.Diagnostics.Process.Start("explorer.exe", null);
        }
    }
}
