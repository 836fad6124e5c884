/*
 * Shows one device's parameters 16 rows at a time in a browser page. SelectDevice resets the
 * paging and asks the subclass to fill m_Zone. FillPage then writes the device name, the page
 * counter and each visible row into the page's components. An edited value is written to the
 * matching descriptor in m_Zone, and the page is redrawn. m_nDevice and m_nTopRow hold the
 * position shared by the key handling, the edit handler and FillPage.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// A page of parameters of one device (a serial servo axis, a serial PLC axis): number,
    /// description, range and present value per row (a value entered is written to the device);
    /// PageUp/PageDown page through the rows, Left/Right switch the device.
    /// </summary>
    public abstract class ParamTableScreen : ScreenBase
    {
        protected const int RowsPerPage = 16;
        protected OCBrowser OCB_Param;
        protected TParamDescriptorZone m_Zone;
        protected int m_nDevice;
        /// <summary>
        /// Index in m_Zone of the first row shown; it stays a multiple of RowsPerPage.
        /// </summary>
        private int m_nTopRow;

        protected abstract string PageFile { get; }
        protected abstract int DeviceCount { get; }
        protected abstract string DeviceName(int nDevice);
        /// <summary>Builds m_Zone (one column, one row per parameter) for the device.</summary>
        protected abstract void LoadZone(int nDevice);

        public override void SetChildFocus()
        {
            OCB_Param.Focus();
        }

        public override void InitComponent()
        {
            // isLoaded guards against building the browser twice.
            if (isLoaded)
                return;
            OCB_Param = new OCBrowser();
            AddBrowserControlIntoScreen(OCB_Param);
            OCB_Param.HStretch = ReLayout.HStretch;
            OCB_Param.VStretch = ReLayout.VStretch;
            OCB_Param.Location = new Point(0, 0);
            OCB_Param.Size = new Size(Width, Height);
            OCB_Param.OnValueChanged += new OCBrowser.BrowserEventHandler(OCB_Param_OnValueChanged);
            // The page is loaded and device 0 selected right away.
            On_Load(this, null);
        }

        public override void On_Load(object sender, EventArgs e)
        {
            OCB_Param.LoadPage(Paths.Res.RePath(@"\Common\AppData\" + PageFile), true);
            SelectDevice(0);
        }

        protected void ShowScreen(object sender, EventArgs e)
        {
            RaiseSwitchScreen(this, false);
            // Before the screen is loaded, no redraw is done.
            if (isLoaded)
                FillPage();
        }

        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.PageDown:
                    // Pages forward only while another row exists; with 40 rows and the top at 32,
                    // 48 < 40 fails.
                    if (m_Zone != null && m_nTopRow + RowsPerPage < m_Zone.RowSize) { m_nTopRow += RowsPerPage; FillPage(); }
                    break;
                case Keys.PageUp:
                    if (m_nTopRow > 0) { m_nTopRow -= RowsPerPage; FillPage(); }
                    break;
                case Keys.Right:
                    // Left and Right keep the device within 0 to DeviceCount - 1.
                    if (m_nDevice + 1 < DeviceCount) SelectDevice(m_nDevice + 1);
                    break;
                case Keys.Left:
                    if (m_nDevice > 0) SelectDevice(m_nDevice - 1);
                    break;
            }
        }

        // "Grid.Inp_Value[n]" is the n-th row of the page.
        private void OCB_Param_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_Zone == null || !e.ComponentName.StartsWith("Grid.Inp_Value["))
                return;
            // Substring(15) drops "Grid.Inp_Value[", and the grid numbers rows from 1. For
            // example, "Grid.Inp_Value[3]" with the top at 16 gives zone row 18.
            int nRow = m_nTopRow + Utility.FastIntParse(e.ComponentName.Substring(15).TrimEnd(']')) - 1;
            // An edit on a blank row past the end of the zone is ignored.
            if (nRow < m_Zone.RowSize)
                m_Zone[0, nRow].Value = Utility.FastIntParse(OCB_Param.ComponentProperty[e.ComponentName + ".Value"]);
            // The page is redrawn so the grid shows the value as stored in the descriptor.
            FillPage();
        }

        private void SelectDevice(int nDevice)
        {
            m_nDevice = nDevice;
            m_nTopRow = 0;
            // m_Zone is cleared first, so a device number at or past DeviceCount shows an empty
            // page.
            m_Zone = null;
            if (nDevice < DeviceCount)
                LoadZone(nDevice);
            FillPage();
        }

        protected void FillPage()
        {
            OCB_Param.ComponentProperty["Lab_Device.Caption"] = m_nDevice < DeviceCount ? DeviceName(m_nDevice) : "";
            int nRows = m_Zone == null ? 0 : m_Zone.RowSize;
            // The page count rounds up and is at least 1. For example, 40 rows with the top at 32
            // gives "3/3", and no rows gives "1/1".
            OCB_Param.ComponentProperty["Lab_Page.Caption"] = string.Format("{0}/{1}", m_nTopRow / RowsPerPage + 1, Math.Max(1, (nRows + RowsPerPage - 1) / RowsPerPage));
            for (int i = 0; i < RowsPerPage; i++)
            {
                string row = "[" + (i + 1) + "].Caption";
                // Grid rows past the end of the zone are blanked.
                bool bHas = m_nTopRow + i < nRows;
                ParamDescriptor pd = bHas ? m_Zone[0, m_nTopRow + i] : null;
                OCB_Param.ComponentProperty["Grid.Lab_No" + row] = bHas ? pd.Title : "";
                OCB_Param.ComponentProperty["Grid.Lab_Desc" + row] = bHas ? pd.Description : "";
                OCB_Param.ComponentProperty["Grid.Lab_Range" + row] = bHas ? pd.Range : "";
                // A null range becomes "" for the input's InputRange.
                OCB_Param.ComponentProperty["Grid.Inp_Value[" + (i + 1) + "].InputRange"] = bHas ? pd.Range ?? "" : "";
                OCB_Param.ComponentProperty["Grid.Inp_Value[" + (i + 1) + "].Value"] = bHas ? pd.Value.ToString() : "";
            }
        }
    }
}
