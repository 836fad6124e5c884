/*
 * Fires a handler when a fixed key sequence is typed, one key per StateMachine call, tracking the
 * index of the next expected key.
 */
using System.Windows.Forms;

namespace Calleno.MMICommon.Tools
{
    public class CmdKeys
    {
		public delegate void Handler();

		private Keys[] m_Keys;
		private int m_nKeyState;
		private Handler m_Cmd;
		
		public CmdKeys(Handler cmd,params Keys[] keys)
		{
			m_nKeyState = 0;
            m_Cmd = cmd;
			m_Keys = keys;
		}

		public void StateMachine(KeyEventArgs e)
		{
			if(e.KeyCode == m_Keys[m_nKeyState])
			{
				if(m_nKeyState == m_Keys.Length-1)
				{
					m_Cmd();
					m_nKeyState = 0;
				}
				else
				{
					++m_nKeyState;
				}
			}
			else if(e.KeyCode == m_Keys[0] )
			{
				// A wrong key that equals the first key restarts the sequence; any other wrong key
				// resets it.
				m_nKeyState = 1;
			}
			else
			{
				m_nKeyState = 0;
			}
		}

    }



}
