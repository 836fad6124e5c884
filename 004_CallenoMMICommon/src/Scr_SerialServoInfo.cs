/*
 * Shows serial servo device data for either normal axes or spindles on an OCBrowser page, three
 * devices side by side with eight info rows each. The two registered actions choose the list,
 * reset paging, switch to this screen and then fill the labels. PageUp and PageDown move the first
 * shown device by three and refill. InitComponent builds the browser once and then calls On_Load,
 * which loads the XML page and refreshes the device data. Browser refreshing is turned on in
 * On_Show and off in On_Hide.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class Scr_SerialServoInfo : ScreenBase
    {
        private OCBrowser OCB_SerialServoInfo;
        private string m_MainBrowserXML = Paths.Res.RePath("\\Common\\AppData\\SerialServoInfo.xml");
        /// <summary>
        /// Info rows per device column. FillDeviceInfo reads InfoItem indexes 0 to 7, so each shown
        /// device needs at least eight items.
        /// </summary>
        private const int m_nRowSize = 8;
        private const int m_nColSize = 3;
        /// <summary>
        /// Device count of the current list. It is reset on each fill and used by PageDown to stop
        /// at the end.
        /// </summary>
        private int m_nTotalCol = 0;
        /// <summary>
        /// Zero-based index of the device shown in the first column.
        /// </summary>
        private int m_nTopCol = 0;
        /// <summary>
        /// Chooses which list FillDeviceInfo shows. It is set by the two show actions.
        /// </summary>
        private SerialServoEnum.AxisType m_CurrAxisType;

        public Scr_SerialServoInfo()
        {
            CreateScreen();
        }
        private void CreateScreen()
        {
            this.ScreenName = "Scr_SerialServoInfo";
            this.AddAction("DoShowNormalAxisInfo", this.DoShowNormalAxisInfo);
            this.AddAction("DoShowSpindleInfo", this.DoShowSpindleInfo);
        }
        private void FillDeviceInfo()
        {
            // If m_CurrAxisType matches neither case, this empty list stays in place, the count
            // becomes 0 and every column is blanked.
            List<SerialServoInfo.DeviceData> tData = new List<SerialServoInfo.DeviceData>();
            switch (m_CurrAxisType)
            {
                case SerialServoEnum.AxisType.NormalAxis:
                    tData = SerialServoInfo.NormalAxisList;
                    break;
                case SerialServoEnum.AxisType.Spindle:
                    tData = SerialServoInfo.SpindleList;
                    break;
            }
            m_nTotalCol = tData.Count;
            if (m_nTopCol == 0)
            {
                OCB_SerialServoInfo.ComponentProperty["Lab_AxisPrev.Visible"] = "False";
            }
            else
            {
                OCB_SerialServoInfo.ComponentProperty["Lab_AxisPrev.Visible"] = "True";
            }

            // The next arrow hides once the page reaches the end. For example, with 7 devices and
            // top 6, 6 + 3 >= 7.
            if ((m_nTopCol + m_nColSize) >= m_nTotalCol)
            {
                OCB_SerialServoInfo.ComponentProperty["Lab_AxisNext.Visible"] = "False";
            }
            else
            {
                OCB_SerialServoInfo.ComponentProperty["Lab_AxisNext.Visible"] = "True";
            }
            for (int i = 1; i <= m_nColSize; i++)
            {
                string nPropertyText;
                nPropertyText = string.Format("Lab_AxisName_{0}.Caption", i);
                // Column i shows device m_nTopCol + i - 1. For example, top 3 and i 2 shows index
                // 4. Columns past the end of the list are blanked instead.
                if (m_nTopCol + i <= m_nTotalCol)
                {
                    OCB_SerialServoInfo.ComponentProperty[nPropertyText] = tData[m_nTopCol + i - 1].Name;
                    for (int j = 1; j <= m_nRowSize; j++)
                    {
                        nPropertyText = String.Format("ParamGrid.Lab_AxisInfo_{0}[{1}].Caption", i.ToString(), j.ToString());
                        OCB_SerialServoInfo.ComponentProperty[nPropertyText] = tData[m_nTopCol + i - 1].InfoItem[j - 1];
                    }
                }
                else
                {
                    // nPropertyText still holds the name caption key at this point, so the empty
                    // name goes to that label.
                    OCB_SerialServoInfo.ComponentProperty[nPropertyText] = "";
                    for (int j = 1; j <= m_nRowSize; j++)
                    {
                        nPropertyText = String.Format("ParamGrid.Lab_AxisInfo_{0}[{1}].Caption", i.ToString(), j.ToString());
                        OCB_SerialServoInfo.ComponentProperty[nPropertyText] = "";
                    }
                }
            }
        }
        private void DoShowNormalAxisInfo(object sender, EventArgs e)
        {
            m_CurrAxisType = SerialServoEnum.AxisType.NormalAxis;
            // Switching lists always restarts at the first device.
            m_nTopCol = 0;
            RaiseSwitchScreen(this, false);
            FillDeviceInfo();
        }
        private void DoShowSpindleInfo(object sender, EventArgs e)
        {
            m_CurrAxisType = SerialServoEnum.AxisType.Spindle;
            m_nTopCol = 0;
            RaiseSwitchScreen(this, false);
            FillDeviceInfo();
        }
        public override void On_Load(object sender, EventArgs e)
        {
            OCB_SerialServoInfo.LoadPage(m_MainBrowserXML, true);
            // The page is loaded before the device data is refreshed. FillDeviceInfo later reads
            // that data from NormalAxisList or SpindleList.
            SerialServoInfo.Refresh();
        }

        public override void On_Show(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            OCB_SerialServoInfo.RefreshEnabled = true;
        }

        public override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            OCB_SerialServoInfo.RefreshEnabled = false;
        }
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.PageUp)
            {
                // Steps back one page and clamps at zero, so the top index never goes negative.
                m_nTopCol -= m_nColSize;
                if (m_nTopCol < 0)
                {
                    m_nTopCol = 0;
                }
                FillDeviceInfo();
            }
            if (e.KeyCode == Keys.PageDown)
            {
                // Advances only while a device exists beyond the current page. With 7 devices the
                // top moves 0, 3, 6 and then stays.
                if (m_nTopCol + m_nColSize < m_nTotalCol)
                {
                    m_nTopCol += m_nColSize;
                }
                FillDeviceInfo();
            }
        }
        public override void InitComponent()
        {
            // Prevents a second browser from being built once the screen is loaded.
            if (this.isLoaded) return;

            OCB_SerialServoInfo = new Calleno.OpenCNC.Forms.OCBrowser();
            // AutoFit uses the screen stretch factors; any other stretch type uses the layout
            // ones.
            OCB_SerialServoInfo.HStretch = (MMIConfig.ScreenStretchType == MMIConfig.EScreenStretchType.AutoFit)
                ? MMIConfig.ScreenHStretch
                : MMIConfig.LayoutHStretch;
            OCB_SerialServoInfo.VStretch = (MMIConfig.ScreenStretchType == MMIConfig.EScreenStretchType.AutoFit)
                ? MMIConfig.ScreenVStretch
                : MMIConfig.LayoutVStretch;
            OCB_SerialServoInfo.Location = new Point(0, 0);
            OCB_SerialServoInfo.Size = new Size(this.Width, this.Height);
            OCB_SerialServoInfo.BorderStyle = BorderStyle.Fixed3D;
            OCB_SerialServoInfo.BackColor = Color.White;
            // Refreshing stays off until On_Show turns it on.
            OCB_SerialServoInfo.RefreshEnabled = false;

            AddBrowserControlIntoScreen(OCB_SerialServoInfo);
            this.Controls.Add(OCB_SerialServoInfo);

            // Runs only after the browser exists, because On_Load uses OCB_SerialServoInfo.
            On_Load(this, null);
        }
    }
}
