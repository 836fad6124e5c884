/*
 * Hosts the installer's six pages in one tab control and routes calls to them by page id. The
 * constructor creates each page once and gives all of them the same background colour. Each gets
 * the same 800 by 502 area, offset 28 pixels from the top, and is added as a child control.
 * PageLayout forwards an operation mode and a data array to the chosen page's Layout, and the
 * static GetPage hands out a page instance to other code.
 */
using System.Windows.Forms;
using System.Drawing;
using Calleno.MMICommon.Tools;

namespace SystemAgent.Page
{
    public class PageManager : TabControl
    {
        //=======================================================================     
        //[Page Instance]
        static PageMain       m_PageMain;
        static PageInfo       m_PageInfo;
        static PageSBSelect   m_PageSBSelect;
        static PageFileDialog m_PageFileDialog;
        static PageConfirm    m_PageConfirm;
        static PageFinish     m_PageFinish;

        //=======================================================================
        public PageManager()
        {
            #region -----Create-----

            //[Main]
            m_PageMain = new PageMain(EPageId.MAIN);
            m_PageMain.BackColor = UIUtility._Color.PageBack;
            // All six pages share this location and size, so they occupy exactly the same area.
            m_PageMain.Location = new Point(0, 28);
            m_PageMain.Size = new Size(800, 502);
            this.Controls.Add(m_PageMain);

            //[Information]
            m_PageInfo = new PageInfo(EPageId.INFO);
            m_PageInfo.BackColor = UIUtility._Color.PageBack;
            m_PageInfo.Location = new Point(0, 28);
            m_PageInfo.Size = new Size(800, 502);
            this.Controls.Add(m_PageInfo);

            //[Select Storage Board]
            m_PageSBSelect = new PageSBSelect(EPageId.SELECT_SB);
            m_PageSBSelect.BackColor = UIUtility._Color.PageBack;
            m_PageSBSelect.Location = new Point(0, 28);
            m_PageSBSelect.Size = new Size(800, 502);
            this.Controls.Add(m_PageSBSelect);
            
            //[File Dialog]
            m_PageFileDialog = new PageFileDialog(EPageId.FILE_DIALOG);
            m_PageFileDialog.BackColor = UIUtility._Color.PageBack;
            m_PageFileDialog.Location = new Point(0, 28);
            m_PageFileDialog.Size = new Size(800, 502);
            this.Controls.Add(m_PageFileDialog);
            
            //[Confirm]
            m_PageConfirm = new PageConfirm(EPageId.CONFIRM);
            m_PageConfirm.BackColor = UIUtility._Color.PageBack;
            m_PageConfirm.Location = new Point(0, 28);
            m_PageConfirm.Size = new Size(800, 502);
            this.Controls.Add(m_PageConfirm);

            //[Finish]
            m_PageFinish = new PageFinish(EPageId.FINISH);
            m_PageFinish.BackColor = UIUtility._Color.PageBack;
            m_PageFinish.Location = new Point(0, 28);
            m_PageFinish.Size = new Size(800, 502);
            this.Controls.Add(m_PageFinish);

            #endregion
        }

        //=======================================================================       
        public void PageLayout(EPageId PageId, EOperation OpMode, object[] data)
        {
            // An id with no matching case falls through the switch, and no page is laid out.
            switch (PageId)
            {
                case EPageId.MAIN:
                    m_PageMain.Layout(OpMode, data);
                    break;
                
                case EPageId.INFO:
                    m_PageInfo.Layout(OpMode, data);
                    break;
                
                case EPageId.SELECT_SB:
                    m_PageSBSelect.Layout(OpMode, data);
                    break;
                
                case EPageId.FILE_DIALOG:
                    m_PageFileDialog.Layout(OpMode, data);
                    break;

                case EPageId.CONFIRM:
                    m_PageConfirm.Layout(OpMode, data);
                    break;

                case EPageId.FINISH:
                    m_PageFinish.Layout(OpMode, data);
                    break;
            }
        }

        //=======================================================================
        public static PageBase GetPage(EPageId PageId)
        {
            switch (PageId)
            {
                case EPageId.MAIN:
                    return m_PageMain;

                case EPageId.INFO:
                    return m_PageInfo;

                case EPageId.SELECT_SB:
                    return m_PageSBSelect;
                
                case EPageId.FILE_DIALOG:
                    return m_PageFileDialog;

                case EPageId.CONFIRM:
                    return m_PageConfirm;

                case EPageId.FINISH:
                    return m_PageFinish;

                // Unknown ids give null, so callers must check the result before using it.
                default:
                    return null;
            }
        }
    }
}
