/*
 * Drives the software-install wizard. DoNext moves from file choice to confirmation, runs the
 * install on confirmation and shows its message on the finish page. DoBack leaves for the main
 * operation or returns to file choice. m_bProcessSuccess, set by the install, decides what Next
 * does on the last page.
 */
using System.Windows.Forms;

namespace SystemAgent
{
    /// <summary>
    /// Wizard flow FILE_DIALOG, CONFIRM, FINISH: checks and installs a package_*.zip; after a
    /// successful install Next exits, so the install goes on at boot.
    /// </summary>
    class OperationInstall : OperationBase
    {
        private Page.PageFileDialog m_PageFileDialog;
        private Page.PageConfirm m_PageConfirm;

        public OperationInstall()
        {
            m_Operation = EOperation.SOFTWARE_INSTALL;
            m_PageFileDialog = (Page.PageFileDialog)Page.PageManager.GetPage(EPageId.FILE_DIALOG);
            m_PageConfirm = (Page.PageConfirm)Page.PageManager.GetPage(EPageId.CONFIRM);

            m_FirstPageId = EPageId.FILE_DIALOG;
            m_LastPageId = EPageId.FINISH;
            m_NextOperation = EOperation.MAIN;
        }

        public override void DoNext()
        {
            if (isLastPage())
            {
                // A failed install returns to the main operation on Next instead of exiting.
                if (m_bProcessSuccess)
                    Application.Exit();
                else
                    fireModeChange(m_NextOperation);
                return;
            }
            switch (m_ActivePageId)
            {
                case EPageId.FILE_DIALOG:
                    // An empty file name keeps the wizard on the file page after the message.
                    if (m_PageFileDialog.FileName.Length == 0)
                    {
                        MessageBox.Show("沒有檔案被選擇(No file has chosen)");
                        return;
                    }
                    // The confirmation page gets the folder first, then the file name.
                    firePageChange(EPageId.CONFIRM, new object[] { m_PageFileDialog.FilePath, m_PageFileDialog.FileName });
                    break;
                case EPageId.CONFIRM:
                    string szMsg = "";
                    // SB.InstallSoftware fills szMsg by ref. A success with no message gets the
                    // default text; a failure shows whatever SB returned, which stays empty if it
                    // set nothing.
                    m_bProcessSuccess = SB.InstallSoftware(m_PageConfirm.FilePath, m_PageConfirm.FileName, ref szMsg);
                    if (m_bProcessSuccess && szMsg.Length == 0)
                        szMsg = "軟體安裝前置程序完成(The pre-process of installing software has finished.)";
                    firePageChange(EPageId.FINISH, new object[] { szMsg });
                    break;
            }
        }

        public override void DoBack()
        {
            // Back on the finish page does nothing, since only the first page and CONFIRM are
            // handled.
            if (isFirstPage())
                fireModeChange(m_NextOperation);
            else if (m_ActivePageId == EPageId.CONFIRM)
                firePageChange(EPageId.FILE_DIALOG, null);
        }
    }
}
