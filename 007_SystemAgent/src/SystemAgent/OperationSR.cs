/*
 * Restore wizard, with the same page path as the backup wizard. SELECT_SB leads to FILE_DIALOG
 * only when restoring from a file, then to CONFIRM and FINISH. The file dialog step refuses to
 * continue until a file is chosen. The restore call's boolean result is kept in m_bProcessSuccess
 * and decides the last step. After a success, Next on FINISH closes the application; after a
 * failure it returns to the main menu. Back retraces the forward path.
 */
using System.Windows.Forms;

using SystemAgent.Page;
using Calleno.MMICommon.Tools;

namespace SystemAgent
{
    /// <summary>
    /// 備份/還原作業模式：還原
    /// </summary>
    class OperationSR : OperationBase
    {
        //----Pages
        PageSBSelect m_PageSBSelect;
        PageFileDialog m_PageFileDialog;
        PageConfirm m_PageConfirm;
        PageFinish m_PageFinish;

        public OperationSR()
        {
            m_Operation = EOperation.SYSTEM_RESTORE;
            //----
            m_PageSBSelect = PageManager.GetPage(EPageId.SELECT_SB) as PageSBSelect;
            m_PageFileDialog = PageManager.GetPage(EPageId.FILE_DIALOG) as PageFileDialog;
            m_PageConfirm = PageManager.GetPage(EPageId.CONFIRM) as PageConfirm;
            m_PageFinish = PageManager.GetPage(EPageId.FINISH) as PageFinish;

            m_FirstPageId = EPageId.SELECT_SB;
            m_LastPageId = EPageId.FINISH;
            // MAIN is where a failed restore and a Back from the first page both lead.
            m_NextOperation = EOperation.MAIN;
        }

        public override void Enter()
        {
            // Cleared on each entry so a success from an earlier run cannot make Next on FINISH
            // close the application.
            m_bProcessSuccess = false;
            firePageChange(m_FirstPageId, new object[] { true });
        }
        
        public override void DoNext()
        {
            if(isLastPage())
            {
                // Success closes the application; a failure returns to the main menu so another
                // attempt can start.
                if (m_bProcessSuccess)
                {
                    Application.Exit();
                }
                else
                {
                    fireModeChange(m_NextOperation);
                }
                return;
            }
            switch(m_ActivePageId)
            {
                case EPageId.SELECT_SB:
                    SBSelectToNextPage();
                    break;
                case EPageId.FILE_DIALOG:
                    FileDialogToConfirmPage();
                    break;
                case EPageId.CONFIRM:
                    ConfirmToFinishPage();
                    break;
            }
        }
        public override void DoBack()
        {
            if (isFirstPage())
            {
                fireModeChange(m_NextOperation);
                return;
            }
            switch (m_ActivePageId)
            {
                case EPageId.FILE_DIALOG:
                    firePageChange(EPageId.SELECT_SB, null);
                    break;
                case EPageId.CONFIRM:
                    ConfirmToPreviousPage();
                    break;
                case EPageId.FINISH:
                    // Back on FINISH does nothing; only Next leaves this page.
                    break;
            }
        }

        void SBSelectToNextPage()
        {
            //----Check file exist
            if (m_PageSBSelect != null)
            {
                // Only RESTORE_FILE needs a source file; other choices go straight to CONFIRM with
                // an empty path.
                if (m_PageSBSelect.SelectItem == SB.SelectItem.RESTORE_FILE)
                {
                    firePageChange(EPageId.FILE_DIALOG, null);
                }
                else
                {
                    firePageChange(EPageId.CONFIRM, new object[] { "" });
                }
            }
        }
        void FileDialogToConfirmPage()
        {
            if (m_PageFileDialog != null)
            {
                // FileName is empty until the file list reports a cursor move, because
                // PageFileDialog.Layout clears it on each visit; the message keeps the user on the
                // dialog.
                if (m_PageFileDialog.FileName.Length == 0)
                {
                    MessageBox.Show("沒有檔案被選擇(No file has chosen)");
                    return;
                }
                // Unlike backup, both the directory and the file name go to CONFIRM, since restore
                // needs an existing file.
                firePageChange(EPageId.CONFIRM, new object[] { m_PageFileDialog.FilePath, m_PageFileDialog.FileName });
            }
        }
        void ConfirmToFinishPage()
        {
            string szErrorMsg = "";
            if (m_PageConfirm != null)
            {
                // The success text needs both a true result and an empty message; for example
                // false with an empty message leaves FINISH showing an empty string.
                m_bProcessSuccess = 
                    SB.DoRestoreSysData(m_PageConfirm.FilePath, 
                                        m_PageConfirm.FileName, 
                                        m_PageSBSelect.SelectItem, 
                                        ref szErrorMsg);
                if (m_bProcessSuccess && (szErrorMsg.Length == 0))
                { szErrorMsg = "系統還原前置程序完成(The pre-process of restoring  system data has finished.)"; }
                firePageChange(EPageId.FINISH, new object[] { szErrorMsg });
            }
        }
        void ConfirmToPreviousPage()
        {
            // Mirrors SBSelectToNextPage so Back returns to the page that led to CONFIRM.
            if (m_PageSBSelect.SelectItem == SB.SelectItem.RESTORE_FILE)
            {
                firePageChange(EPageId.FILE_DIALOG, null);
            }
            else
            {
                firePageChange(EPageId.SELECT_SB, null);
            }
        }
    }
}
