/*
 * Shows the single INFO page. Because that page is both first and last, Next and Back each return
 * to the main operation.
 */
using SystemAgent;
using System.Windows.Forms;

namespace SystemAgent
{
    class OperationInfo : OperationBase
    {
        private Page.PageInfo m_PageInfo;

        public OperationInfo()
            : base()
        {
            this.m_Operation = EOperation.INFO;
            this.m_PageInfo = (Page.PageInfo)Page.PageManager.GetPage(EPageId.INFO);

            this.m_FirstPageId = EPageId.INFO;
            this.m_LastPageId = EPageId.INFO;
            this.m_NextOperation = EOperation.MAIN;
        }

      

        #region OperationBase Funcation

        public override void DoNext()
        {
            // This holds whenever INFO is active, and INFO is the only page this operation shows.
            if (this.isLastPage())
            {
                this.fireModeChange(m_NextOperation);
            }
           
        }

        public override void DoBack()
        {
            if (this.isFirstPage())
            {
           
                this.fireModeChange(m_NextOperation);
            }
           
        }

        #endregion
        
    }
}
