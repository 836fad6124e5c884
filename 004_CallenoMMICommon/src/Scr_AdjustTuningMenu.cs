/*
 * Screen that hosts a browser control for the servo adjust and tuning page. Its single action
 * waits for serial servo data while showing a progress box. It then refreshes the axis list,
 * enables or disables the AutoTuning key, switches to this screen and loads the page.
 */
using System;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
	public class Scr_AdjustTuningMenu : ScreenBase
	{
        private OCBrowser m_OCBAdjustTuning;
        private ProgressBox m_Progressbar;
        
        public Scr_AdjustTuningMenu()
		{
			CreateSreen();
			base.LoadScreen(this);
			InitFenuActionDic();
		}

		public override void InitComponent()
		{
			// Builds the browser only once; later calls return at once.
			if (this.isLoaded)
				return;
			m_OCBAdjustTuning = new OCBrowser();
			AddBrowserControlIntoScreen(m_OCBAdjustTuning);
			m_OCBAdjustTuning.HStretch = ReLayout.HStretch;
			m_OCBAdjustTuning.VStretch = ReLayout.VStretch;
            m_OCBAdjustTuning.Size = ReLayout.Size(800, 470);
            m_OCBAdjustTuning.Text = "m_OCBAdjustTuning";
            m_OCBAdjustTuning.BringToFront();
            
            On_Load(this, null);
        }
		
		private void CreateSreen()
		{
			this.ScreenName = "Scr_AdjustTuningMenu";
			this.Text = "Scr_AdjustTuningMenu";
		}
		
		void InitFenuActionDic()
		{
            AddAction("DoShowAdjustTuning", DoShowAdjustTuning);
        }

        /// <summary>
        /// Blocks the calling thread, polling every 1.5 s. Progress starts at 10 and rises by one
        /// per poll up to 99, reached after 89 polls, then shows 100 once the data is ready.
        /// </summary>
        void DoShowAdjustTuning(object sender, EventArgs e)
        {
            int Progress = 10;
            while (!Machine.SerialServo.isServoDataReady)
            {
                // 正在更新伺服資料, 更新伺服資料的時候會進入這個事件, 所以這時只顯示進度條沒做其他事
                if (m_Progressbar == null)
                {
                    m_Progressbar = new ProgressBox();
                }
                m_Progressbar.ControlBox = false;
                m_Progressbar.Update(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"), Progress);
                System.Threading.Thread.Sleep(1500);
                
                if (Progress < 99)
                {
                    Progress++;
                }
            }


            if (m_Progressbar != null)
            {
                m_Progressbar.Update(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"), 100);
                // Dropping the reference makes the next wait create a fresh box.
                m_Progressbar = null;
            }

            Machine.SerialServo.UpdateAllAxesList();
            // The key state follows the servo flag on every call, so it reflects the axes just
            // refreshed.
            if (Machine.SerialServo.isEnableAutoTuning)
            {
                CustomApi.Fbr_FunctionKey.Button["AutoTuning"].Enabled = true;
            }
            else
            {
                CustomApi.Fbr_FunctionKey.Button["AutoTuning"].Enabled = false;
            }


            RaiseSwitchScreen(this, true);
            m_OCBAdjustTuning.LoadPage(Paths.Res.RePath(@"\Common\AppData\AdjustTuningMenu.xml"), true);
        }
    }
	
}
