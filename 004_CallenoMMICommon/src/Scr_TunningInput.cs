/*
 * A pop-up screen that hosts one browser control, loaded from XML, and collects either one value
 * or a list of values as a single integer. Call UpdateScreen first to load the layout and read the
 * grid names. Call SetInputDetail next to fill in ranges, formats, values, captions and units and
 * to resize the panel. GetValue then reads the fields back. In multi mode, GetValue packs each
 * field into its own bit slice, and the slice widths come from the stored InputDetail list. Each
 * focus change shows the focused field's range as a hint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class Scr_TunningInput : ScreenBase
    {        
        /// <summary>
        /// This is the only control on the screen. Every read and write goes through
        /// ComponentProperty keys of the form "component.attribute".
        /// </summary>
        private OCBrowser OCB_Input;
        /// <summary>
        /// The number of fields GetValue reads in multi mode. Only SetInputDetail's multi branch
        /// changes it from 1.
        /// </summary>
        private int m_nTotalInput = 1;
        /// <summary>
        /// Set by UpdateScreen from the first and last Grid Name in the XML. Item labels live in
        /// the first grid; inputs and units live in the second. Both stay empty until a loaded XML
        /// contains a grid.
        /// </summary>
        string strGridTableName1 = "";
        string strGridTableName2 = "";
        /// <summary>
        /// The component name that SetChildFocus moves focus to. It stays empty until
        /// SetInputDetail runs.
        /// </summary>
        string strFocus = "";
        private InputScreenType m_Type;
        /// <summary>
        /// Kept so that GetValue can read each field's bit width.
        /// </summary>
        private List<InputDetail> m_InfoList;

        /// <summary>
        /// Places the screen at the panel's origin and gives it the panel's size.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = new Point(0, 0);
            this.Size = LearnPanel.Size;
        }

        public Scr_TunningInput()
        {
            CreateScreen();
        }

        /// <summary>
        /// 開始創建Screen的內容
        /// </summary>
        private void CreateScreen()
        {

            this.OCB_Input = new Calleno.OpenCNC.Forms.OCBrowser();

            //建立Screen，產生Browser Control
            this.CloseButtonVisible = false;
            this.SetPopupbase(true);
            this.SuspendLayout();
            this.AddBrowserControlIntoScreen(this.OCB_Input);

            //對Control進行屬性設定
            this.OCB_Input.HStretch = Calleno.MMICommon.Tools.ReLayout.HStretch;
            this.OCB_Input.VStretch = Calleno.MMICommon.Tools.ReLayout.VStretch;

            this.OCB_Input.Location = Tools.ReLayout.Point(0, 0);
            // This is only the starting size. OnResize later fits the browser to the base class's
            // client rectangle.
            this.OCB_Input.Size = Tools.ReLayout.Size(this.Width, this.Height);
            
            this.OCB_Input.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.OCB_Input.ForeColor = System.Drawing.Color.Blue;
            // Refresh stays off while the screen is hidden. On_Show turns it on and On_Hide turns
            // it off again.
            this.OCB_Input.RefreshEnabled = false;
            this.OCB_Input.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12F, System.Drawing.FontStyle.Regular);

            this.OCB_Input.OnFocusChanged +=new OCBrowser.BrowserEventHandler(OCB_Input_OnFocusChanged);

            //ScreenSize
            this.ClientSize = Tools.ReLayout.Size(405, 340);

            this.ResumeLayout(false);
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle tInnerRect = base.GetClientRect();

            // Guards against resize events that arrive before CreateScreen has assigned the
            // browser.
            if (this.OCB_Input != null)
            {
                this.OCB_Input.Location = new Point(tInnerRect.X, tInnerRect.Y);
                this.OCB_Input.Size = new Size(tInnerRect.Width, tInnerRect.Height);
            }

            base.OnResize(e); // Important!
        }

        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Escape hides the screen. This handler ignores every other key.
                this.setScreenHide(this);
            }
        }
    
        public override void On_Load(object sender, EventArgs e)
        {
        }

        public override void On_Show(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {          
            OCB_Input.RefreshEnabled = true;
            OCB_Input.Focus();

            // Switches the function key bar to the "SerialTunningInput" set while this screen is
            // shown.
            CustomApi.Fbr_FunctionKey.LinkTo("SerialTunningInput");
        }

        public override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {             
            OCB_Input.RefreshEnabled = false;
        }

        public override void SetChildFocus()
        {
            OCB_Input.SetFocusTo(strFocus);
        }

        private void RePanelSize(Size tNewSize)
        {
            this.Size = tNewSize;

        }

        /// <summary>
        /// An empty single field returns -99999999, and an unknown type returns 0. Multi mode needs
        /// m_InfoList, so SetInputDetail must have run in multi mode first.
        /// </summary>
        public int GetValue()
        {
            string strValue = "";

            if (m_Type == InputScreenType.Singal)
            {
                // Every lowercase "h" is removed, so "1Ah" becomes "1A" before parsing.
                strValue = System.Convert.ToString(OCB_Input.ComponentProperty["Inp_Value.Value"].Replace("h", ""));
                if (strValue == "")
                {
                    return -99999999;
                }
                string strInUpper = OCB_Input.ComponentProperty["Inp_Value.InputFormat"].ToUpper();

                //將16進位轉成10進位
                if (strInUpper.IndexOf("LONG:") > -1 && strInUpper.IndexOf("H") > -1)
                {
                    return System.Convert.ToInt32(strValue, 16);
                }
                else
                {
                    return System.Convert.ToInt32(strValue);
                }               
            }
            else if (m_Type == InputScreenType.Multi)
            {
                // Field i is masked to its width and placed just above the bits of the fields
                // before it. With widths 4 and 4 and values 3 and 10: 3&15=3 shifted by 0 gives 3,
                // and 10&15=10 shifted by 4 gives 160, for a total of 163.
                int iShiftBits = 0;
                int iReturnValue = 0;
                for (int i = 0; i < m_nTotalInput; i++)
                {
                    string AttrRoot = string.Format("{0}.Inp_Value[{1}]", strGridTableName2,i+1);
                    // Each field is read as hexadecimal when its InputFormat is a LONG with H,
                    // otherwise as decimal; the trailing "h" is stripped first.
                    string strInUpper = OCB_Input.ComponentProperty[AttrRoot + ".InputFormat"].ToUpper();
                    // Unlike single mode, an empty field has no sentinel here; after the strip it
                    // reaches Convert.ToInt32 as "".
                    string strField = OCB_Input.ComponentProperty[AttrRoot + ".Value"].Replace("h", "");
                    int nValue = (strInUpper.IndexOf("LONG:") > -1 && strInUpper.IndexOf("H") > -1) ? System.Convert.ToInt32(strField, 16) : System.Convert.ToInt32(strField);
                    int nWidth = m_InfoList[i].iBits;
                    // 2^nWidth-1 is the mask of the low nWidth bits; a width of 4 gives 15. Bits
                    // above the width are dropped.
                    iReturnValue = iReturnValue + (((nValue & System.Convert.ToInt32(Math.Pow(2,nWidth)-1)) << iShiftBits));
                    iShiftBits = iShiftBits + nWidth;
                    
                }
                return iReturnValue;
            }
            else
            {
                return 0;
            }

        }
        /// <summary>
        /// Call this after UpdateScreen, because the multi keys contain the grid names. Single mode
        /// reads only InfoList[0]. A unit is hidden when it is empty, and in single mode also when
        /// it is "--". "Read Only" entries are disabled.
        /// </summary>
        public void SetInputDetail(List<InputDetail> InfoList ,string strUnit,InputScreenType ScreenType)
        {
            m_Type = ScreenType;
            switch (m_Type)
            {
                case InputScreenType.Singal:
                    {
                        OCB_Input.ComponentProperty["Inp_Value.InputRange"] = InfoList[0].strRange;
                        OCB_Input.ComponentProperty["Inp_Value.InputFormat"] = InfoList[0].strFormat;
                        OCB_Input.ComponentProperty["Inp_Value.Value"] = InfoList[0].strValue;
                        if (strUnit != "" && strUnit != "--")
                        {
                            OCB_Input.ComponentProperty["Lab_Unit.Caption"] = strUnit;
                            OCB_Input.ComponentProperty["Lab_Unit.Visible"] = "True";
                        }

                        if (InfoList[0].strPermission == "Read Only")
                        {
                            OCB_Input.ComponentProperty["Inp_Value.Enabled"] = "False";
                        }
                        strFocus = "Inp_Value";
                        // The height is 70 per entry plus 50, passed through ReLayout.Size. One
                        // entry gives 120.
                        this.RePanelSize(Tools.ReLayout.Size(this.Width, InfoList.Count * 70 + 50));
                        break;
                    }
                case InputScreenType.Multi:
                    {
                        for (int i = 0; i < InfoList.Count; i++)
                        {
                            String AttrLabCa = String.Format("{0}.Lab_Item[{1}]",strGridTableName1,i+1);
                            String AttrInput = String.Format("{0}.Inp_Value[{1}]", strGridTableName2,i+1);
                            String AttrUnit = String.Format("{0}.Lab_Unit[{1}]", strGridTableName2, i + 1);
                            OCB_Input.ComponentProperty[AttrInput + ".InputRange"] = InfoList[i].strRange;
                            OCB_Input.ComponentProperty[AttrInput + ".InputFormat"] = InfoList[i].strFormat;
                            OCB_Input.ComponentProperty[AttrInput + ".Value"] = InfoList[i].strValue;
                            if(InfoList[i].strCaption != "")
                            {
                                OCB_Input.ComponentProperty[AttrLabCa + ".Caption"] = InfoList[i].strCaption;
                                OCB_Input.ComponentProperty[AttrLabCa + ".Visible"] = "True";                            
                            }
                            if (strUnit != "")
                            {
                                OCB_Input.ComponentProperty[AttrUnit + ".Caption"] = strUnit;
                                OCB_Input.ComponentProperty[AttrUnit + ".Visible"] = "True";  
                            }
                            if (InfoList[i].strPermission == "Read Only")
                            {
                                OCB_Input.ComponentProperty[AttrInput + ".Enabled"] = "False";
                            }
                           
                        }
                        // More than four rows switches to 30 per row. Six entries give 230, while
                        // three give 260.
                        if (InfoList.Count > 4)
                        {
                            this.RePanelSize(Tools.ReLayout.Size(this.Width, InfoList.Count * 30 + 50));
                        }
                        else
                        {
                            this.RePanelSize(Tools.ReLayout.Size(this.Width, InfoList.Count * 70 + 50));
                        }
                        m_nTotalInput = InfoList.Count;
                        // Focus starts on the first input of the second grid.
                        strFocus = String.Format("{0}.Inp_Value[{1}]", strGridTableName2, 1);
                        break;
                    }
            }
            // Stored for both types, but only GetValue's multi branch uses it.
            m_InfoList = InfoList;
        }
        

        public enum InputScreenType
        {
            Singal,
            Multi
        }

        private void OCB_Input_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // Reads the InputRange of whichever component just took focus.
            RaisePutHint(this, new HintEventArgs("Range : " + OCB_Input.ComponentProperty[e.ComponentName + ".InputRange"]));
           
        }

        public void UpdateScreen(string strScrXML, string strScrName)
        {
            OCB_Input.LoadXML(strScrXML);
            // The offset 11 is the length of the text Grid Name=". The first match names the label
            // grid and the last names the input grid. A layout with one grid gives both variables
            // the same name, and a layout with none leaves the old names in place.
            if (strScrXML.LastIndexOf("Grid Name=\"") > -1)
            {
                strGridTableName1 = strScrXML.Substring(strScrXML.IndexOf("Grid Name=\"") + 11, strScrXML.Substring(strScrXML.IndexOf("Grid Name=\"") + 11).IndexOf("\""));
                strGridTableName2 = strScrXML.Substring(strScrXML.LastIndexOf("Grid Name=\"") + 11, strScrXML.Substring(strScrXML.LastIndexOf("Grid Name=\"") + 11).IndexOf("\""));
            }

        }
    }
}
