/*
 * Watches the key stream for two fixed key sequences: one starts explorer.exe and the other calls
 * Platform.SoftReboot. The static m_RD instance runs the constructor when the class is first used.
 * That constructor reads the RDMode value from the registry and builds the command list.
 * Key_StateMachine then passes each key event to every CmdKeys matcher in order.
 */
using System;

using System.Collections.Generic;

using System.Data;





using System.Windows.Forms;



using System.Diagnostics;





using OpenNETCF.Win32;

namespace Calleno.MMICommon.Tools
{
    public class RD
    {
        private static bool m_isRdMode = false;
        private static List<CmdKeys> m_CmdList;
        /// <summary>
        /// Creating this instance fills m_CmdList and m_isRdMode before any static member is used.
        /// </summary>
        private static RD m_RD = new RD();
        public static bool isRdMode
        {
            get { return m_isRdMode; }
        }
        public static void Key_StateMachine(KeyEventArgs e) 
        {
            for(int i = 0;i<m_CmdList.Count;){
                CmdKeys ptrCmd = m_CmdList[i++];
                ptrCmd.StateMachine(e);
            }
        }
        public RD()
        {
            ReadRDMode();
            InitCmdKeys();
        }
        void ReadRDMode()
        {
            OpenNETCF.Win32.RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Comm\\FTPD", true);
            // The key is created when it is missing, so GetValue always has a key to read.
            if (regKey == null)
            {
                regKey = Registry.LocalMachine.CreateSubKey("Comm\\FTPD");
            }
            object rdmode = regKey.GetValue("RDMode");
            // Only a stored value of 1 turns the mode on; it is never turned off here.
            if (rdmode != null && Convert.ToInt32(rdmode) == 1)
            {
                m_isRdMode = true;
            }
        }
        void InitCmdKeys()
        {
            m_CmdList = new List<CmdKeys>();
            CmdKeys cmdCheck = new CmdKeys(new CmdKeys.Handler(Explorer),
                Keys.Up, Keys.Up, Keys.Down, Keys.Down, Keys.Left,Keys.Right,Keys.Left,Keys.Right,
                Keys.Escape,Keys.Escape,Keys.Escape,Keys.Escape);
            m_CmdList.Add(cmdCheck);
            cmdCheck = new CmdKeys(new CmdKeys.Handler(Platform.SoftReboot),
                Keys.Up, Keys.Left, Keys.Down, Keys.Right, Keys.Up, Keys.Left, Keys.Down, Keys.Right,
                Keys.Escape, Keys.Escape, Keys.Escape, Keys.Escape);
            m_CmdList.Add(cmdCheck);
        }
        void Explorer()
        {
            System.Diagnostics.Process.Start("explorer.exe", null);
        }
        
    }

}
