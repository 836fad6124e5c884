/*
 * Main-menu operation mode, which uses the single MAIN page as both its first and last page. Next
 * hands control to whatever mode the page has chosen; Back on that page asks for confirmation and
 * closes the application.
 */
using System.Windows.Forms;

using SystemAgent.Page;

namespace SystemAgent
{
    /// <summary>
    /// 主選單 作業模式類別(Operation Class of Submenu)
    /// </summary>
    class OperationMain : OperationBase
    {
        //----PageMain
        PageMain m_PageMain;

        #region Constructor
        public OperationMain()
        {
            m_Operation = EOperation.MAIN;
            m_PageMain = PageManager.GetPage(EPageId.MAIN) as PageMain;

            // First and last page are both MAIN, so the isLastPage check in DoNext and the
            // isFirstPage check in DoBack can both hold on that one page.
            m_FirstPageId = EPageId.MAIN;
            m_LastPageId = EPageId.MAIN;
        }
        #endregion
        #region DoNext
        public override void DoNext()
        {
            if (isLastPage() && (m_PageMain != null))
            {
                // The target mode is read from the page at the moment Next is pressed, so it
                // follows the user's latest choice.
                m_NextOperation = m_PageMain.NextOpMode;
                fireModeChange(m_NextOperation);
            }
        }
        #endregion
        #region DoBack
        public override void DoBack()
        {
            if (isFirstPage())
            {
                DialogResult drExitMessageBoxResult = MessageBox.Show("確定離開(Exit)?\n(OK:Enter, Cancel:Esc)", "提示(Hint)", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                // Only OK exits; Cancel leaves the menu showing.
                if (drExitMessageBoxResult == DialogResult.OK)
                {
                    Application.Exit();
                }
            }
        }
        #endregion
    }
}
