/*
 * Backup wizard. Its pages come from PageManager and are shared with other modes, so each
 * transition passes fresh data through firePageChange. The path runs SELECT_SB, then FILE_DIALOG
 * only for an external backup, then CONFIRM, then FINISH, and Next on FINISH returns to the main
 * menu. Back retraces the same path, and Back on SELECT_SB also returns to the main menu.
 */
using SystemAgent.Page;

namespace SystemAgent
{
    /// <summary>
    /// 備份/還原操作模式：備份
    /// </summary>
    class OperationSB : OperationBase
    {
        //----Pages
        PageSBSelect m_PageSBSelect;
        PageFileDialog m_PageFileDialog;
        PageConfirm m_PageConfirm;
        PageFinish m_PageFinish;

        public OperationSB()
        {
            m_Operation = EOperation.SYSTEM_BACKUP;
            //----
            m_PageSBSelect = PageManager.GetPage(EPageId.SELECT_SB) as PageSBSelect;
            m_PageFileDialog = PageManager.GetPage(EPageId.FILE_DIALOG) as PageFileDialog;
            m_PageConfirm = PageManager.GetPage(EPageId.CONFIRM) as PageConfirm;
            m_PageFinish = PageManager.GetPage(EPageId.FINISH) as PageFinish;

            m_FirstPageId = EPageId.SELECT_SB;
            m_LastPageId = EPageId.FINISH;
            // MAIN is the target both for leaving after FINISH and for backing out of the first
            // page.
            m_NextOperation = EOperation.MAIN;
        }

        public override void Enter()
        {
            m_bProcessSuccess = false;
            // Each entry starts on the selection page; the flag is cleared before any page
            // changes.
            firePageChange(m_FirstPageId, new object[] { true });
        }

        public override void DoNext()
        {
            // On FINISH, Next leaves the mode; the switch below handles only the pages before it.
            if (isLastPage())
            {
                fireModeChange(m_NextOperation);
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
            if(isFirstPage())
            {
                fireModeChange(m_NextOperation);
                return;
            }
            switch(m_ActivePageId)
            {
                case EPageId.FILE_DIALOG:
                    firePageChange(EPageId.SELECT_SB, null);
                    break;
                case EPageId.CONFIRM:
                    ConfirmToPreviousPage();
                    break;
                // Back on FINISH is ignored, so the finished backup cannot be re-run by stepping
                // back.
                case EPageId.FINISH:
                    break;
            }
        }

        void SBSelectToNextPage()
        {
            //----Check file exist
            if (m_PageSBSelect != null)
            {
                // Only an external backup needs a save location; other choices skip the file
                // dialog and give CONFIRM an empty path.
                if (m_PageSBSelect.SelectItem == SB.SelectItem.BACKUP_EXTERNAL)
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
                // The confirm page gets the directory the file list is in, not a file name.
                firePageChange(EPageId.CONFIRM, new object[] { m_PageFileDialog.FilePath });
            }
        }
        void ConfirmToFinishPage()
        {
            string szErrorMsg = "";
            if (m_PageConfirm != null)
            {
                // Errors come back only through szErrorMsg; an empty string is treated as success,
                // and m_bProcessSuccess stays as Enter left it.
                SB.DoBackupSysData(m_PageConfirm.FilePath, m_PageConfirm.FileName, m_PageConfirm.FileComment, m_PageSBSelect.SelectItem, ref szErrorMsg);

                if (szErrorMsg.Length == 0)
                { szErrorMsg = "系統備份完成(System backup process has finished.)"; }
                // FINISH shows either the error text from SB or the success line.
                firePageChange(EPageId.FINISH, new object[] { szErrorMsg });
            }
        }
        void ConfirmToPreviousPage()
        {
            // Mirrors SBSelectToNextPage so Back returns to the page that led to CONFIRM.
            if (m_PageSBSelect.SelectItem == SB.SelectItem.BACKUP_EXTERNAL)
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
