/*
 * Runs a two-page removal wizard. Enter opens the confirm page. Next on the confirm page calls
 * SB.OCResRemove and shows its error text, or a completion message, on the finish page. Next on
 * the finish page returns to the main operation. Back leaves from the confirm page and does
 * nothing on the finish page.
 */
namespace SystemAgent
{
    class OperationOCResRemove : OperationBase
    {
        private Page.PageConfirm m_PageConfirm;
        private Page.PageFinish m_PageFinish;

        public OperationOCResRemove()
            : base()
        {
            this.m_Operation = EOperation.OCRES_REMOVE;

            this.m_PageConfirm = (Page.PageConfirm)Page.PageManager.GetPage(EPageId.CONFIRM);
            this.m_PageFinish = (Page.PageFinish)Page.PageManager.GetPage(EPageId.FINISH);

            this.m_FirstPageId = EPageId.CONFIRM;
            this.m_LastPageId = EPageId.FINISH;
            this.m_NextOperation = EOperation.MAIN;
        }


        #region OperationBase Funcation

        public override void Enter()
        {
            // Passes one empty string as the page argument, so the confirm page opens with a
            // single blank text.
            this.firePageChange(this.m_FirstPageId,new object[]
            {
                ""
            });
        }
        
        public override void DoNext()
        {
            if (this.isLastPage())
            {
                this.fireModeChange(m_NextOperation);
            }
            else
            {
                switch (this.m_ActivePageId)
                {
                    case EPageId.CONFIRM:
                        string strError = "";

                        SB.OCResRemove(ref strError);

                        // An empty strError is taken as success and replaced by the completion
                        // message shown on the finish page.
                        if (strError.Length == 0)
                        {
                            strError = "人機客製檔案移除完成(OCRes remove process has finished.)";
                        }

                        this.firePageChange(EPageId.FINISH, new object[]
                        {
                            strError
                        }
                        );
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
                    // Ignored, so a finished removal cannot be confirmed again.
                    case EPageId.FINISH:
                        break;
                }
            }
        }

        #endregion

    }
}
