/*
 * Keeps a static list of key sequences that run commands. The static m_RD initializer runs the
 * constructor, which fills m_CmdList, and Key_StateMachine passes every key event to each CmdKeys,
 * so each sequence tracks its own progress.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.Tools
{
    public class RD
    {
        private static List<CmdKeys> m_CmdList;
        private static bool m_isRdMode = false;

        public static bool isRdMode
        {
            get
            {
                return m_isRdMode;
            }
        }

        public static void Key_StateMachine(KeyEventArgs e)
        {
            int i = 0;
            while (i < m_CmdList.Count)
            {
                CmdKeys cmd = m_CmdList[i++];
                cmd.StateMachine(e);
            }
        }

        public RD()
        {
            ReadRDMode();
            InitCmdKeys();
        }

        private void ReadRDMode()
        {
        }

        private void InitCmdKeys()
        {
            m_CmdList = new List<CmdKeys>();

            CmdKeys.Handler cmd = new CmdKeys.Handler(Explorer);
            CmdKeys cKey = new CmdKeys(cmd, new Keys[]{
            Keys.Up,Keys.Up,Keys.Down,Keys.Down,
            Keys.Left,Keys.Right,Keys.Left,Keys.Right,
            Keys.Escape,Keys.Escape,Keys.Escape,Keys.Escape
            });
            m_CmdList.Add(cKey);

            // Two rounds of Up, Left, Down, Right followed by four Escapes trigger
            // Platform.SoftReboot. Both sequences end in the same four Escapes but are tracked
            // apart, so finishing one does not advance the other.
            cmd = new CmdKeys.Handler(Platform.SoftReboot);
            cKey = new CmdKeys(cmd, new Keys[]{
            Keys.Up,Keys.Left,Keys.Down,Keys.Right,
            Keys.Up,Keys.Left,Keys.Down,Keys.Right,
            Keys.Escape,Keys.Escape,Keys.Escape,Keys.Escape
            });
            m_CmdList.Add(cKey);
        }

        /// <summary>
        /// As a static field initializer, this runs before Key_StateMachine first reads m_CmdList,
        /// so the list is already built by then.
        /// </summary>
        private static RD m_RD = new RD();

        void Explorer()
        {
            Process.Start("explorer.exe", null);
        }
    }
}
