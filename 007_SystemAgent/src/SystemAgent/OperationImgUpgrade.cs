/*
 * Runs the image-upgrade wizard. The file chosen on the file dialog page is passed to the confirm
 * page. Next on the confirm page hands that path and name to SB.InstallImage, and the finish page
 * then shows either the error text or a reboot countdown. The outcome is kept in
 * m_bProcessSuccess, which decides whether Next on the finish page reboots or returns to the main
 * operation. After success only, a one-second UI timer counts m_nWaitTime down from 10000 ms and
 * reboots at zero.
 */
using System;
using System.Windows.Forms;
using Calleno.MMICommon;
using Tools = Calleno.MMICommon.Tools;


namespace SystemAgent
{
    class OperationImgUpgrade : OperationBase
    {
        const string finishMsg = "映像檔安裝完成，系統即將自動重新啟動，或者立即按'下一步'重新啟動\n(The process has finished. System will reboot by itself or by pressing 'Next'.)";

        private Page.PageFileDialog m_PageFileDialog;
        private Page.PageConfirm m_PageConfirm;
        private Page.PageFinish m_PageFinish;

        private Timer tmr_1000ms;
        private int m_nWaitTime;

        public OperationImgUpgrade()
            : base()
        {
            this.m_Operation = EOperation.IMAGE_UPGRADE;

            this.m_PageFileDialog = (Page.PageFileDialog)Page.PageManager.GetPage(EPageId.FILE_DIALOG);
            this.m_PageConfirm = (Page.PageConfirm)Page.PageManager.GetPage(EPageId.CONFIRM);
            this.m_PageFinish = (Page.PageFinish)Page.PageManager.GetPage(EPageId.FINISH);

            this.m_FirstPageId = EPageId.FILE_DIALOG;
            this.m_LastPageId = EPageId.FINISH;
            this.m_NextOperation = EOperation.MAIN;

            tmr_1000ms = new Timer();
            tmr_1000ms.Interval = 1000;
            tmr_1000ms.Enabled = false;
            tmr_1000ms.Tick += new EventHandler(tmr_1000ms_Tick);
        }

        #region OperationBase Funcation

        public override void DoNext()
        {
            // Next on the finish page reboots only after a successful install; otherwise it
            // returns to the main operation. Pressing it during the countdown reboots at once.
            if (this.isLastPage())
            {
                //调用windows CE系统的自动重启
                if (this.m_bProcessSuccess)
                {
                    Tools.CE.SoftReboot();
                }
                else
                {
                    this.fireModeChange(m_NextOperation);
                }
 
            }
            else
            {
                switch (this.m_ActivePageId)
                {
                    case EPageId.FILE_DIALOG:
                        FileDialogToConfirmPage();
 
                        break;

                    case EPageId.CONFIRM:
                        ConfirmToFinishPage();

                        break;
                }
            }
        }

        public override void DoBack()
        {
            if (this.isFirstPage())
            {
                this.fireModeChange(m_NextOperation);
            }
            else
            {
                switch (this.m_ActivePageId)
                {

                    case EPageId.CONFIRM:
                        this.firePageChange(EPageId.FILE_DIALOG, null);
                        break;

                    // Back is ignored on the finish page, so the install cannot be run again from
                    // here.
                    case EPageId.FINISH:
                        break;
                }
            }
        }

        #endregion
        private void FileDialogToConfirmPage()
        {
            if (this.m_PageFileDialog != null)
            {
                // An empty name shows a message and leaves the user on the file dialog page.
                if (this.m_PageFileDialog.FileName.Length == 0)
                {
                    MessageBox.Show("沒有檔案被選擇(No file has chosen)");
                    return;
                }
                
                this.firePageChange(EPageId.CONFIRM,new object[]
                {
                     this.m_PageFileDialog.FilePath,
                     this.m_PageFileDialog.FileName,
                });
            }
        }

        private void ConfirmToFinishPage()
        {
            string strError = "";
            if (this.m_PageConfirm != null)
            {
                // On failure, the finish page shows whatever text SB.InstallImage left in
                // strError.
                this.m_bProcessSuccess = SB.InstallImage(this.m_PageConfirm.FilePath, this.m_PageConfirm.FileName,ref strError);

                if (this.m_bProcessSuccess)
                {
                    // On success, the error text is replaced by the finish message with the
                    // starting count 10 after a tab, and the countdown starts at 10000 ms.
                    strError = finishMsg + "\t10";
                    tmr_1000ms.Enabled = true;
                    m_nWaitTime = 10000;
                }

                this.firePageChange(EPageId.FINISH,new object[]
                {
                    strError
                });
            }
        }

        /// <summary>
        /// Runs on the UI thread once a second. From 10000, successive ticks show 9, 8 and so on
        /// down to 0. The next tick finds 0, stops the timer and reboots, about 11 seconds after
        /// the install.
        /// </summary>
        private void tmr_1000ms_Tick(object sender, EventArgs e)
        {
            string strMsg = "";

            if (m_nWaitTime <= 0)
            {
                tmr_1000ms.Enabled = false;
                Tools.CE.SoftReboot();
                return;
            }
            else
            {
                m_nWaitTime -= 1000;
                strMsg = finishMsg + "\t " + (m_nWaitTime / 1000).ToString();

            }

            this.firePageChange(EPageId.FINISH, new object[]
            {
                strMsg
            });
        }
       
    }
}
