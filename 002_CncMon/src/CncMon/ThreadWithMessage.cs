/*
 * Stores a title and message so the parameterless ThreadProc can act as a thread start that shows
 * them.
 */
using Calleno.MMICommon;

namespace CncMon
{
    public class ThreadWithMessage
    {
        string strTitle;
        string strMsg;
        public ThreadWithMessage(string Title,string Msg)
        {
            strMsg = Msg;
            strTitle = Title;
        }

        public void ThreadProc()
        {
            ShowMessageBox.Show(strMsg, strTitle);
        }
    }
}
