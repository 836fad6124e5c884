/*
 * Shows data acquisition progress in a panel with a title label, a percentage label and a progress
 * bar from 0 to 100. CreateScreen builds the controls at fixed positions. OnResize then places
 * them relative to the panel size. UpdateProgress and UpdateProgressTitle change the displayed
 * values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon {
    /**
     * @brief : Acquire data Progress form
    */
    public class Scr_AcqProgress : Panel {
        private ProgressBar m_AcqProgress;
        private Label m_ProgressTitle;
        private Label m_ProgressValue;
        public Scr_AcqProgress ( ) {
            CreateScreen ( );
        }


        #region Windows 窗體設計工具產生的程式碼 
        /// <summary> 
        /// 設計工具支援所需的方法 - 請勿使用程式碼編輯器修改 
        /// 這個方法的內容。 
        /// </summary> 
        private void CreateScreen ( ) {
            m_AcqProgress = new ProgressBar ( );
            m_ProgressTitle = new Label ( );
            m_ProgressValue = new Label ( );
            // 
            // m_AcqProgress
            // 
            m_AcqProgress.Location = new Point ( 128,336 );
            m_AcqProgress.Size = new Size ( 312,30 );
            m_AcqProgress.Maximum = 100;
            m_AcqProgress.Minimum = 0;

            m_ProgressTitle.Location = new Point ( 128,10 );
            m_ProgressTitle.Size = new Size ( 312,30 );
            m_ProgressTitle.Font = new Font (
                MMIConfig.DefAppFontType,
                12 * MMIConfig.FontStretch,
                FontStyle.Regular );
            // The title text is read from the resource map under the acquisition progress key.
            m_ProgressTitle.Text = ResMap.Lookup ( "MMI::Diagnostic::AcqProgress" );

            m_ProgressValue.Location = new Point ( 128,10 );
            m_ProgressValue.Font = new Font (
                MMIConfig.DefAppFontType,
                12 * MMIConfig.FontStretch,
                FontStyle.Regular );
            m_ProgressValue.Size = new Size ( 312,30 );

            // These are starting positions only; OnResize places the controls again whenever the
            // panel size changes.
            ClientSize = new Size ( 724,410 );
            Controls.Add ( m_ProgressTitle );
            Controls.Add ( m_ProgressValue );
            Controls.Add ( m_AcqProgress );
        }
        #endregion

        protected override void OnResize ( EventArgs e ) {
            // 
            // m_AcqProgress
            // 
            m_AcqProgress.Location = new Point ( 50,60 );
            // The bar keeps a 50-pixel margin on each side, starts at y 60 and leaves 30 pixels
            // below it.
            m_AcqProgress.Size = new Size ( Width - 100,Height - 90 );

            m_ProgressTitle.Location = new Point ( 50,20 );
            m_ProgressTitle.Size = new Size ( Width - 150,30 );
            // The title runs from x 50 to Width - 100, and the percentage label fills the next 50
            // pixels, so it ends where the bar ends.
            m_ProgressValue.Location = new Point ( Width - 100,20 );
            m_ProgressValue.Size = new Size ( 50,30 );
            base.OnResize ( e );
        }

        /**
         * @brief : Update Exciter Progress and Percentage
         * @param : Int Percentage
        */
        public void UpdateProgress ( int Acq_Percentage ) {
            // ProgressBar throws ArgumentOutOfRangeException for values outside Minimum..Maximum,
            // so the value must be in 0..100.
            m_AcqProgress.Value = Acq_Percentage;
            m_ProgressValue.Text = Acq_Percentage.ToString ( ) + " %";
        }


        /**
         * @brief : Update Exciter Progress
         * @param : Int SampleTime
        */
        public void UpdateProgressTitle ( int SampleTime ) {
            // The sample time is placed in front of the resource title with a "u " suffix,
            // replacing the title text.
            m_ProgressTitle.Text = SampleTime.ToString ( ) + "u " + ResMap.Lookup ( "MMI::Diagnostic::AcqProgress" );
        }
    }
}
